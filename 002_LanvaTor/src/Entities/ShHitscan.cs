/*
 * Shared hitscan behaviour for usable items. A sphere cast from the owner's origin finds the first
 * destroyable in range that is not the owner. On a client, only the main player reports the hit to
 * the server with its aim and burst. On the server, hits by non-human owners apply HitEffect
 * directly. Use also restarts the muzzle flash on clients.
 */
using UnityEngine;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Required;
using LanvaTor.API;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ShHitscan : ShUsable
    {
        [SerializeField]
        protected DamageIndex damageIndex;
        /// <summary>
        /// Damage type set per item, replacing the Null default of ShEquipable.
        /// </summary>
        public override DamageIndex DamageProperty { get { return damageIndex; } }
        public float range = 128f;

        [SerializeField]
        protected ParticleSystem flashParticles;

        private const float radius = 1f;

        /// <summary>
        /// The sweep covers range minus radius, so the sphere's front edge reaches the full range:
        /// with 128 and 1 it sweeps 127, plus the 1-unit radius. Hits on the owner's own colliders
        /// are rejected.
        /// </summary>
        public override bool HitCheck(ref RaycastHit hit)
        {
            return Physics.SphereCast(owner.originT.position, radius, owner.originT.forward, out hit, range - radius, MaskIndex.allHitscanMask) && hit.collider.GetComponentInParent<ShDestroyable>() != owner;
        }

        protected override void HitComplete(RaycastHit hit)
        {
            ShDestroyable destroyable = hit.collider.GetComponentInParent<ShDestroyable>();
            if (destroyable)
            {
                // The client sends the hit only from the main player's copy, so other players'
                // copies do not report shots.
                if (manager.isClient)
                {
                    if (owner.clPlayer.isMain)
                        manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.CheckHit, owner.originT.rotation, destroyable.ID, currentBurst);
                }
                else if (!owner.isHuman)
                {
                    HitEffect(destroyable, owner, hit.collider);
                }
            }
        }

        /// <summary>
        /// Empty by default; subclasses define what a hit does.
        /// </summary>
        public virtual void HitEffect(ShDestroyable hitTarget, ShPlayer source, Collider collider) { }

        public override void Use()
        {
            base.Use();

            if (manager.isClient && flashParticles)
            {
                // If the effect is still inside its duration, Simulate(0) rewinds it, so a new
                // shot starts the flash from the beginning.
                if (flashParticles.time < flashParticles.main.duration) //restarts after aborted
                    flashParticles.Simulate(0);

                // False means child particle systems are not played.
                flashParticles.Play(false);
            }
        }
    }
}
