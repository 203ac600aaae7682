/*
 * Server-side base for explosives. Initialize records when the explosive becomes armed, and
 * Destroy deals area damage before the base removal. Subclasses compare activateTime with the
 * current time before they detonate.
 */
using UnityEngine;

using LanvaTor.Utility;
using LanvaTor.Managers;
using LanvaTor.API;
using LanvaTor.Entities;

namespace LanvaTor.Entities
{
    public class SvExplosion : SvThrown
    {
        /// <summary>
        /// Damage, range and prime time are set on the prefab, and damage and range default to 0.
        /// </summary>
        [SerializeField]
        protected float damage = 0;
        [SerializeField]
        protected float range = 0;
        [SerializeField]
        protected float primeTime;
        protected float activateTime;

        public override void Initialize()
        {
            // Set before the base initialization; for example, a prime time of 2 at time 10 arms
            // the explosive at 12.
            activateTime = Time.time + primeTime;

            base.Initialize();
        }

        public override void Destroy()
        {
            // Damage comes before base.Destroy, which also removes the item from the thrower's
            // list.
            ExplosionDamage(range, damage, thrower);

            base.Destroy();
        }
    }
}
