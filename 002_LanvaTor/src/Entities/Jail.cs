/*
 * Jail entities. The shared part registers each jail in the manager's jails list during
 * Initialize. The server part reacts to colliders leaving the jail's trigger once the game has
 * started. A thrown object with the same index as ballThrown is destroyed as it leaves. A living
 * human controller whose job is Prisoner is charged with PrisonBreak, has the job reset, and is
 * sent a ResetCharacter message.
 */
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Jobs;
using LanvaTor.Utility.Parameters;
using LanvaTor.Utility.Networking;
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Entities
{
    public class ShJail : ShEntity
    {
        /// <summary>
        /// Each read builds a new PrefabParameters from this game object.
        /// </summary>
        public override Parameters Parameters => new PrefabParameters(gameObject);

        public override void Initialize()
        {
            // The jail is registered before base.Initialize runs.
            manager.jails.Add(this);
            base.Initialize();
        }
    }

    public class SvJail : SvEntity
    {
        [SerializeField] protected ShThrown ballThrown;

        protected void OnTriggerExit(Collider other)
        {
            if (!ShManager.gameStarted) return;

            //check if escaping ball
            var thrown = other.GetComponent<ShThrown>();
            // The comparison uses the index, not the instance, so any thrown object of the same
            // kind as ballThrown is destroyed when it leaves the trigger.
            if (thrown && thrown.index == ballThrown.index)
            {
                thrown.Destroy();
                return;
            }

            //catching prisoner
            var movable = other.GetComponent<ShMovable>();
            if (movable)
            {
                // The check is made on whoever is controlling the movable, so a prisoner leaving
                // inside a vehicle is also caught.
                ShPlayer insider = movable.ActiveController();
                if (insider && insider.isHuman && !insider.IsDead() && insider.job is Prisoner)
                {
                    // The crime is added before the job is reset, while the player's job is still
                    // Prisoner.
                    insider.svPlayer.SvAddCrime(CrimeIndex.PrisonBreak, null);
                    insider.svPlayer.SvResetJob(false);
                    insider.svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.ResetCharacter);
                }
            }
        }
    }
}
