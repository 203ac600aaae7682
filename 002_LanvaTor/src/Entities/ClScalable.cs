/*
 * Applies an entity's scale on the client by reading a Vector3 from the stream right after the
 * base entity data.
 */
using LanvaTor.Utility.Networking;
using UnityEngine;


namespace LanvaTor.Entities
{
    public class ClScalable : ClEntity
    {
        public override void ClEntityData(MyReader reader)
        {
            base.ClEntityData(reader);
            entity.GetPositionT().localScale = reader.ReadVector3();
        }
    }
}
