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
    /// The game's own handlers of the movable events (transports; players raise their own):
    /// damage takes health and is shown to the clients around, death waits the respawn delay,
    /// and a respawn puts a placed movable back where it first stood with full health, while a
    /// random one goes back to its pool.
    /// </summary>
    public class Movable : IScript
    {
        public Movable()
        {
            GameSourceHandler.Add(Events.Movable.OnDamage, new Action<ShMovable, DamageIndex, float, ShPlayer, Collider>(OnDamage));
            GameSourceHandler.Add(Events.Movable.OnDeath, new Action<ShMovable>(OnDeath));
            GameSourceHandler.Add(Events.Movable.OnRespawn, new Action<ShMovable>(OnRespawn));
        }

        private static void OnDamage(ShMovable movable, DamageIndex damageIndex, float amount, ShPlayer attacker, Collider collider)
        {
            if (movable.IsDead())
                return;

            movable.svMovable.lastAttacker = attacker;
            TakeHealth(movable, amount);
        }

        /// <summary>
        /// Clients get the new health first, so at zero they see the death too.
        /// </summary>
        public static void TakeHealth(ShMovable movable, float amount)
        {
            movable.health -= amount;
            movable.svMovable.Send(SvSendType.Local, Channel.Reliable, (byte)SendOpcodes.UpdateHealth, movable.ID, movable.health);
            if (movable.IsDead())
                movable.ShDie();
        }

        public static void OnDeath(ShMovable movable)
        {
            movable.svMovable.StartCoroutine(movable.svMovable.RespawnDelay());
        }

        public static void OnRespawn(ShMovable movable)
        {
            if (movable.svMovable.randomSpawn)
                movable.svMovable.Despawn();
            else
                movable.svMovable.ResetOriginal();
        }
    }
}
