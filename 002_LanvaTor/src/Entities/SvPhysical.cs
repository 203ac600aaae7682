/*
 * Sends a physical entity's state over the network. A coroutine sends position and rotation
 * sendRate times per second on the unreliable channel. It sends to each human in the local sectors
 * except the entity's own controller, and keeps each sent state in a 16-entry history. SvForce
 * applies an impulse and reports it reliably to a human controller. ActivateParameters fills slots
 * 4 to 7 of the activation arguments with position, rotation and both velocities.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using LanvaTor.API;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using LanvaTor.Collections;
using LanvaTor.Required;

namespace LanvaTor.Entities
{
    public class SvPhysical : SvDestroyable
    {
        const byte forcePacket = (byte)SendOpcodes.Force;
        const byte entityStatePacket = (byte)SendOpcodes.EntityState;

        public ShPhysical physical;

        [NonSerialized]
        public ShEntity selfMarker;

        [NonSerialized]
        public Queue<NetState> stateBuffer = new Queue<NetState>();

        public void PushStateUpdate(bool hard)
        {
            // A hard push drops all history, leaving only the state enqueued next.
            if (hard)
                stateBuffer.Clear();

            stateBuffer.Enqueue(new NetState(physical));
            // Caps the history at 16 by dropping the oldest state after a push.
            if (stateBuffer.Count > 16)
                stateBuffer.Dequeue();
        }

        public void SvForce(Vector3 force)
        {
            physical.positionRB.AddForce(force, ForceMode.Impulse);

            ShPlayer controller = physical.ActiveController();
            if (controller && controller.isHuman)
                controller.svPlayer.Send(SvSendType.Self, Channel.Reliable, forcePacket, force);
        }

        protected virtual IEnumerator SendUpdatesToPlayers()
        {
            // The interval is fixed when the coroutine starts, so with the default sendRate of 8
            // it waits 0.125 s, and later changes to sendRate are ignored.
            WaitForSeconds delay = new WaitForSeconds(1 / physical.sendRate);
            while (true)
            {
                yield return delay;

                // A sleeping body sends nothing and adds no history.
                if (!physical.positionRB.IsSleeping())
                {
                    var enumerator = localSectors.GetEnumerator();
                    while (enumerator.MoveNext())
                        foreach (ShEntity x in enumerator.Current.centered)
                            if (x.isHuman && x != physical.ActiveController())
                                x.svEntity.Send(SvSendType.Self, Channel.Unreliable, entityStatePacket, physical.ID, physical.GetPosition(), physical.GetRotation());

                    PushStateUpdate(false);
                }
            }
        }

        protected override IEnumerator CheckLocalSectors()
        {
            yield return null;

            NewSector(GetEntitySector());

            WaitForSeconds delay = new WaitForSeconds(1);
            while (true)
            {
                // After the first NewSector, the sector is refreshed once a second. SameSector is
                // used when the sector is unchanged and NewSector when it has changed. Both are
                // skipped while sector is null.
                if (sector != null)
                {
                    Sector newSector = GetEntitySector();
                    if (sector == newSector)
                        SameSector(newSector);
                    else
                        NewSector(newSector);
                }

                yield return delay;
            }
        }
        protected override void OnEnable()
        {
            base.OnEnable();

            // Each enable starts another update coroutine.
            StartCoroutine(SendUpdatesToPlayers());
        }

        protected override void ActivateParameters()
        {
            if (activateArgs == null)
            {
                // Size 8 is used only when no derived override has allocated first. Slots below 4
                // are left for the base call that follows.
                activateArgs = new object[8];
            }
            activateArgs[4] = physical.GetPosition();
            activateArgs[5] = physical.GetRotation();
            activateArgs[6] = physical.positionRB.velocity;
            activateArgs[7] = physical.positionRB.angularVelocity;

            base.ActivateParameters();
        }
    }
}
