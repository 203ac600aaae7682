using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility.Parameters;
using UnityEngine;

namespace LanvaTor.Prefabs
{
    public class RestrictedArea : Serialized
    {
        public override Parameters Parameters => new PrefabParameters(gameObject);
        public override bool SendInitial => false;

        /// <summary>
        /// Each entry adds a Trespassing crime to the controller of the vehicle or body, unless that
        /// controller is in law enforcement.
        /// </summary>
        protected void OnTriggerEnter(Collider other)
        {
            if (!ShManager.gameStarted)
            {
                return;
            }

            // Works for a player on foot and for a vehicle alike, because both are ShMovable and
            // ActiveController resolves who is in control.
            ShMovable shMovable = other.GetComponent<ShMovable>();
            if (shMovable)
            {
                ShPlayer shPlayer = shMovable.ActiveController();
                if (shPlayer && shPlayer.job.info.groupIndex != Utility.Jobs.GroupIndex.LawEnforcement)
                {
                    shPlayer.svPlayer.SvAddCrime(Utility.CrimeIndex.Trespassing, null);
                }
            }
        }
    }
}
