/*
 * Gives a wheeled vehicle entering the trigger an instant forward speed gain of boost, at most
 * once per second per vehicle.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility.Parameters;
using UnityEngine;

namespace LanvaTor.Prefabs
{
    public class SpeedBoostZone : Serialized
    {
        public float boost;

        public override Parameters Parameters => new SpeedBoostZoneParameters(this);
        public override bool SendInitial => true;

        protected void OnTriggerEnter(Collider other)
        {
            if (!ShManager.gameStarted)
            {
                return;
            }

            ShWheeled shWheeled = other.GetComponent<ShWheeled>();
            if (shWheeled && Time.time > shWheeled.nextBoostTime)
            {
                shWheeled.nextBoostTime = Time.time + 1f;
                // VelocityChange ignores mass, and the relative force pushes along the vehicle's
                // own forward axis.
                shWheeled.positionRB.AddRelativeForce(0, 0, boost, ForceMode.VelocityChange);
            }
        }
    }
}
