/*
 * Shared base for thrown entities. On the server it launches the entity along its forward
 * direction when spawned, and it reports the configured collected item.
 */
using UnityEngine;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Entities;

namespace LanvaTor.Entities
{
    public class ShThrown : ShPhysical
    {
        public SvThrown svThrown;
        [SerializeField]
        protected float velocity;
        [SerializeField]
        protected ShItem collectedItem = null;

        public override void Spawn(Vector3 position, Quaternion rotation, Transform placeT)
        {
            // The base spawn runs first, so the position transform is in place before the velocity
            // is read from it.
            base.Spawn(position, rotation, placeT);

            // Only the server sets velocity; for example, a velocity of 10 facing (0,0,1) gives
            // (0,0,10).
            if (manager.isServer)
                SetVelocity(GetPositionT().forward * velocity);
        }

        public override ShItem GetCollectedItem()
        {
            // Null unless a collected item is set on the prefab.
            return collectedItem;
        }
    }
}
