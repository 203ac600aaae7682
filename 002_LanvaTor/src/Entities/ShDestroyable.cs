/*
 * Shared health state for entities that can die. Health is reset to maxStat on every spawn, and
 * health at or below zero counts as dead, which also ends attackability. Dying raises the death
 * event on the server only and then destroys the entity on either side.
 */
using System;
using UnityEngine;
using LanvaTor.Entities;
using LanvaTor.Utility;
using LanvaTor.Managers;
using LanvaTor.API;
using Events = LanvaTor.API.Events;

namespace LanvaTor.Entities
{
    public class ShDestroyable : ShMountable
    {
        public SvDestroyable svDestroyable;
        [NonSerialized]
        public float health;
        /// <summary>
        /// Spawn and RestoreStats reset health to this value, and healing caps at it.
        /// </summary>
        public float maxStat = 20f;

        public virtual void RestoreStats() { health = maxStat; }
        /// <summary>
        /// Empty override, so these entities ignore applied force.
        /// </summary>
        public override void AddForce(Vector3 force) { }
        public override bool IsAttackable(ShPlayer attacker)
        {
            return base.IsAttackable(attacker) && !IsDead();
        }
        public override bool IsDead()
        {
            return health <= 0;
        }
        public virtual void ShDie()
        {
            // Only the server raises OnDeath; Destroy runs on both sides.
            if (manager.isServer)
                GameSourceHandler.Call(Events.Destroyable.OnDeath, this);

            Destroy();
        }

        public override void Spawn(Vector3 position, Quaternion rotation, Transform placeT)
        {
            // Health is restored before the base spawn runs, so the entity is never live with
            // stale health.
            RestoreStats();
            base.Spawn(position, rotation, placeT);
        }
    }
}
