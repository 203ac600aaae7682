/*
 * Server-side health handling for destroyable entities. Damage raises the OnDamage event with its
 * arguments and does not change health in this method. Heal and SvKillSelf act only while the
 * entity is alive, and a self-kill sends the final health to local clients.
 */
using System;
using System.Linq;
using UnityEngine;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.API;
using Events = LanvaTor.API.Events;
using LanvaTor.Utility.AI;
using LanvaTor.Required;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class SvDestroyable : SvMountable
    {
        public ShDestroyable destroyable;

        /// <summary>
        /// Cleared by SvKillSelf, so a self-kill records no attacker.
        /// </summary>
        [NonSerialized]
        public ShPlayer lastAttacker;

        public virtual void Damage(DamageIndex damageIndex, float amount, ShPlayer attacker = null, Collider collider = null)
        {
            GameSourceHandler.Call(Events.Destroyable.OnDamage, destroyable, damageIndex, amount, attacker, collider);
        }

        public virtual void Heal(float amount)
        {
            // Capped at maxStat; for example, health 15, maximum 20 and amount 10 give 20.
            if (!destroyable.IsDead())
                destroyable.health = Mathf.Min(destroyable.health + amount, destroyable.maxStat);
        }

        public virtual void SvKillSelf()
        {
            if (!destroyable.IsDead())
            {
                // Cleared before ShDie, so the death event does not see a previous attacker.
                lastAttacker = null;
                destroyable.ShDie();

                // Sent after the death, so clients receive the health value left after dying.
                Send(SvSendType.Local, Channel.Reliable, (byte)SendOpcodes.UpdateHealth, destroyable.ID, destroyable.health);
            }
        }
    }
}
