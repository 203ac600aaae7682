/*
 * Server scalable entity that carries its local scale in initialization data and can change it at
 * runtime.
 */
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Managers;
using UnityEngine;
using LanvaTor.Required;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class SvScalable : SvEntity
    {
        public ShScalable scalable;

        public override void InitializeParameters(ref object[] initializeArgs, bool isPlayer)
        {
            // Six slots unless the caller already allocated an array, such as SvTrigger's seven;
            // slot 5 gets the scale after the base call.
            if (initializeArgs == null)
                initializeArgs = new object[6];

            base.InitializeParameters(ref initializeArgs, isPlayer);

            initializeArgs[5] = entity.GetPositionT().localScale;
        }

        public void SvSetScale(Vector3 scale)
        {
            scalable.GetPositionT().localScale = scale;
            // Applies the scale locally, then sends AssignScale to every other client.
            Send(SvSendType.AllOthers, Channel.Reliable, (byte) SendOpcodes.AssignScale, scalable.ID, scale);
        }
    }
}
