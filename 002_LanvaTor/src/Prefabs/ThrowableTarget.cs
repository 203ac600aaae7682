/*
 * Pays the thrower of any thrown object that enters the trigger, then destroys that object.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility.Parameters;
using UnityEngine;

namespace LanvaTor.Prefabs
{
    public class ThrowableTarget : Serialized
    {
        [SerializeField]
        private Transform positionT;

        public override Parameters Parameters => new PrefabParameters(gameObject);
        public override bool SendInitial => false;

        protected void OnTriggerEnter(Collider other)
        {
            if (!ShManager.gameStarted)
            {
                return;
            }

            ShThrown shThrown = other.GetComponent<ShThrown>();
            if (shThrown)
            {
                ShPlayer shPlayer = shThrown.svThrown.thrower;
                // The reward is the distance from positionT to the thrower, raised to the power
                // 1.5 and rounded: 16 m pays 64 and 100 m pays 1000.
                shPlayer?.TransferMoney(Utility.DeltaInv.AddToMe, Mathf.RoundToInt(Mathf.Pow(Vector3.Distance(positionT.position, shPlayer.GetPosition()), 1.5f)), true);
                shThrown.Destroy();
            }
        }
    }
}
