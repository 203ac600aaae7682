/*
 * Server trigger that adds its color to initialization data and broadcasts color changes. It also
 * turns physics trigger enter and exit into named events that carry the entering entity and the
 * trigger's identifier.
 */
using LanvaTor.API;
using UnityEngine;

namespace LanvaTor.Entities
{
    using LanvaTor.Managers;
    using LanvaTor.Utility;
    using LanvaTor.Utility.Networking;
    public class SvTrigger : SvScalable
    {
        public ShTrigger trigger;

        public override void InitializeParameters(ref object[] initializeArgs, bool isPlayer)
        {
            if (initializeArgs == null)
                initializeArgs = new object[7];

            base.InitializeParameters(ref initializeArgs, isPlayer);

            initializeArgs[6] = trigger.color;
        }

        protected void OnTriggerEnter(Collider other)
        {
            // Nothing fires before the game has started or when no enter event name is set.
            if (!ShManager.gameStarted || string.IsNullOrEmpty(trigger.enterEvent))
                return;
            
            // playersOnly limits events to colliders whose GameObject has an ShPlayer; otherwise
            // any ShPhysical qualifies.
            if (trigger.playersOnly)
            {
                var player = other.GetComponent<ShPlayer>();
                if (player)
                    EventsHandler.Call(trigger.enterEvent, player, trigger.identifier);
            }
            else
            {
                var physical = other.GetComponent<ShPhysical>();
                if (physical)
                    EventsHandler.Call(trigger.enterEvent, physical, trigger.identifier);
            }
        }

        protected void OnTriggerExit(Collider other)
        {
            // Mirrors OnTriggerEnter, using the exit event name.
            if (!ShManager.gameStarted || string.IsNullOrEmpty(trigger.exitEvent))
                return;
            
            if (trigger.playersOnly)
            {
                var player = other.GetComponent<ShPlayer>();
                if (player)
                    EventsHandler.Call(trigger.exitEvent, player, trigger.identifier);
            }
            else
            {
                var physical = other.GetComponent<ShPhysical>();
                if (physical)
                    EventsHandler.Call(trigger.exitEvent, physical, trigger.identifier);
            }
        }

        public void SvSetColor(Color color)
        {
            trigger.color = color;
            // The color is stored before the AssignColor message goes to every other client.
            Send(SvSendType.AllOthers, Channel.Reliable, (byte) SendOpcodes.AssignColor, trigger.ID, color);
        }
    }
}
