/*
 * Client-side behaviour for mountable entities, with empty subclasses for destroyable, damage and
 * fire entities. Mount and mount-back actions are added ahead of the base entity actions and send
 * requests for seat 0 or seat 1 to the server. Activation reads the base flag and then a byte
 * array of rider IDs, one per seat, which fills the occupants array. PlayAlert plays the horn
 * locally and, for the main player, notifies the server.
 */
using LanvaTor.Client.Buttons;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Callbacks;
using LanvaTor.Utility.Networking;
using UnityEngine;

namespace LanvaTor.Entities
{
    public class MountableButtons : ActionableButtons
    {
        public Translation mount;
        public Translation mountBack;
    }

    public class ClMountable : ClEntity
    {
        [SerializeField] protected ShMountable mountable;

        [SerializeField] protected AudioSource horn;

        public override void RefreshActions()
        {
            actions.Add(new Action(ClManager.mountableButtons.mount, MountTest, MountAction));
            actions.Add(new Action(ClManager.mountableButtons.mountBack, MountBackTest, MountBackAction));

            base.RefreshActions();
        }

        public void PlayAlert()
        {
            if (horn && !horn.isPlaying)
            {
                // The horn always sounds locally. The Horn opcode is sent only when the active
                // controller is the main player.
                horn.Play();

                var active = mountable.ActiveController();

                if (active && active.clPlayer.isMain)
                {
                    clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Horn);
                }
            }
        }

        public virtual void RealPhysicsActive(bool setting)
        {
        }

        protected bool MountTest()
        {
            return entity.isWorldEntity && clManager.myPlayer.CanMount(mountable, true, 0, out _);
        }

        protected void MountAction()
        {
            clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.MountPrimary, entity.ID);
        }

        protected bool MountBackTest()
        {
            // Requires at least two seats and checks seat 1, while MountTest checks seat 0.
            return entity.isWorldEntity && mountable.seats.Length > 1 &&
                   clManager.myPlayer.CanMount(mountable, true, 1, out _);
        }

        protected void MountBackAction()
        {
            clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.MountBack, entity.ID);
        }

        public override void ClActivateEntity(MyReader reader)
        {
            base.ClActivateEntity(reader);
            // The rider bytes are read after the base class has consumed its boolean. This matches
            // the order in which they appear in the reader.
            DeserializeRiders(reader.ReadBytesAndSize());
        }

        protected void DeserializeRiders(byte[] array)
        {
            // A null array leaves the current occupants unchanged.
            if (array == null) return;

            var destinationArray = new byte[Sizes.ID];

            for (var i = 0; i < mountable.seats.Length; i++)
            {
                // Seat i's ID starts at offset i·Sizes.ID. For example, seat 1 reads the bytes
                // from Sizes.ID up to 2·Sizes.ID−1. The array must hold seats·Sizes.ID bytes, or
                // ConstrainedCopy throws.
                System.Array.ConstrainedCopy(array, i * Sizes.ID, destinationArray, 0, Sizes.ID);
                mountable.occupants[i] = EntityCollections.FindByID<ShPlayer>(MyConverter.ToInt32(destinationArray));
            }
        }

        public virtual void TurnOn()
        {
        }

        public virtual void TurnOff()
        {
        }
    }


    /// <summary>
    /// Turns the three mountable hooks into no-ops for entities that can be destroyed.
    /// </summary>
    public class ClDestroyable : ClMountable
    {
        public override void RealPhysicsActive(bool setting)
        {
            //don't do this on destroyable entities
        }
        
        public override void TurnOn()
        {
            //don't do this on destroyable entities
        }

        public override void TurnOff()
        {
            //don't do this on destroyable entities
        }
    }

    public class ClDamage : ClDestroyable
    {
    }

    public class ClFire : ClDamage
    {
    }
}
