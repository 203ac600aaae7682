using System;
using UnityEngine;
using LanvaTor.API;
using LanvaTor.API.Types;
using LanvaTor.Entities;
using LanvaTor.Required;
using LanvaTor.Utility.Networking;
using Events = LanvaTor.API.Events;

namespace LanvaTor.GameSource
{
    /// <summary>
    /// The game's own handler of the destroyable events (what is not a movable: fires, thrown
    /// things, mines): damage takes health, and at none left the destroyable dies, which destroys
    /// it (a mine or grenade goes off, a fire goes out).
    /// </summary>
    public class Destroyable : IScript
    {
        public Destroyable()
        {
            GameSourceHandler.Add(Events.Destroyable.OnDamage, new Action<ShDestroyable, DamageIndex, float, ShPlayer, Collider>(OnDamage));
        }

        private static void OnDamage(ShDestroyable destroyable, DamageIndex damageIndex, float amount, ShPlayer attacker, Collider collider)
        {
            if (destroyable.IsDead())
                return;

            destroyable.svDestroyable.lastAttacker = attacker;
            destroyable.health -= amount;
            if (destroyable.IsDead())
                destroyable.ShDie();
            else
                destroyable.svDestroyable.Send(SvSendType.Local, Channel.Reliable, (byte)SendOpcodes.UpdateHealth, destroyable.ID, destroyable.health);
        }
    }
}
