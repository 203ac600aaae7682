/*
 * Shared door that holds its server part and spawn point. Its save check logs an error when the
 * server part has no paired other door.
 */
using LanvaTor.Utility.Parameters;
using UnityEngine;

namespace LanvaTor.Entities
{
    public class ShDoor : ShScalable
    {
        public override Parameters Parameters => new DoorParameters(this);

        public SvDoor svDoor;

        public Transform spawnPoint;

        public override void CheckSave()
        {
            base.CheckSave();

            if (!svDoor.other)
                Debug.LogError(
                    $"[BLDR] {name} missing Other Door reference {GetPosition()} Int: {GetPlaceIndex()}");
        }
    }
}
