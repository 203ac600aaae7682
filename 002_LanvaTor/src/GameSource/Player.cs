using System;
using UnityEngine;
using LanvaTor.API;
using LanvaTor.API.Types;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Required;
using LanvaTor.Utility;
using Events = LanvaTor.API.Events;

namespace LanvaTor.GameSource
{
    /// <summary>
    /// The game's own handlers of the player events: damage by body part and armour, knock-outs,
    /// death (the held item dropped, the killer's job judges the kill) and respawn at a spawn
    /// location after the respawn delay.
    /// </summary>
    public class Player : IScript
    {
        public Player()
        {
            GameSourceHandler.Add(Events.Player.OnDamage, new Action<ShPlayer, DamageIndex, float, ShPlayer, Collider>(OnDamage));
            GameSourceHandler.Add(Events.Player.OnDeath, new Action<ShPlayer, ShPlayer>(OnDeath));
            GameSourceHandler.Add(Events.Player.OnRespawn, new Action<ShPlayer>(OnRespawn));
        }

        /// <summary>
        /// Head when the collider hit is centred at eye height or above (less 0.25), else body;
        /// no collider (a hit the client reported) is the body.
        /// </summary>
        public static int Hitbox(ShPlayer player, Collider collider)
        {
            return collider && collider.bounds.center.y >= player.GetRotationT().position.y - 0.25f ? HitboxIndex.Head : HitboxIndex.Body;
        }

        /// <summary>
        /// A head hit counts double and no armour stops it; on the body worn protection (e.g. 0.3
        /// for a vest) takes its share of all but the world's own harm (DamageIndex.Null).
        /// </summary>
        public static float BodyDamage(ShPlayer player, DamageIndex damageIndex, float amount, Collider collider)
        {
            if (Hitbox(player, collider) == HitboxIndex.Head)
                return amount * 2f;
            return damageIndex == DamageIndex.Null ? amount : amount * (1f - Mathf.Clamp01(player.armor));
        }

        /// <summary>
        /// A hit on the player's own shield does nothing. A blow by fists (Melee) or a stun that
        /// would kill knocks out instead; a knocked-out player dies from the next one.
        /// </summary>
        private static void OnDamage(ShPlayer player, DamageIndex damageIndex, float amount, ShPlayer attacker, Collider collider)
        {
            if (player.IsDead() || collider && collider == player.shieldCollider)
                return;

            amount = BodyDamage(player, damageIndex, amount, collider);
            if (player.health - amount <= 0f && (damageIndex == DamageIndex.Melee || damageIndex == DamageIndex.Stun) &&
                player.GetStanceIndex() != StanceIndex.KnockedOut)
            {
                player.svPlayer.SvDismount();
                player.svPlayer.SetStance(StanceIndex.KnockedOut);
                return;
            }

            Movable.TakeHealth(player, amount);
        }

        /// <summary>
        /// The player falls; what it held (not the hands or a restraint) drops where it fell, the
        /// killer's job judges the kill (murder of an innocent, gang wars), and the respawn delay
        /// starts.
        /// </summary>
        private static void OnDeath(ShPlayer player, ShPlayer attacker)
        {
            SvPlayer svPlayer = player.svPlayer;
            svPlayer.SetStance(StanceIndex.Dead);

            ShEquipable held = player.curEquipable;
            if (held && held.index != player.manager.hands.index && player.HasItem(held.index))
            {
                if (svPlayer.svManager.AddNewEntity(ShManager.GetEntity<ShItem>(held.index), player.GetPlace(), player.GetPosition() + Vector3.up, player.GetRotation(), false))
                    player.TransferItem(DeltaInv.RemoveFromMe, held.index, 1, true);
                svPlayer.SvSetEquipable(player.manager.hands.index);
            }

            if (attacker && attacker != player)
                attacker.job.OnKillPlayer(player);

            svPlayer.StartCoroutine(svPlayer.RespawnDelay());
        }

        /// <summary>
        /// A human comes back at a random spawn location (its first place if the map has none),
        /// an NPC where it was placed, or to its pool when it was a random spawn; standing and
        /// with full health.
        /// </summary>
        private static void OnRespawn(ShPlayer player)
        {
            SvPlayer svPlayer = player.svPlayer;
            if (!player.isHuman)
            {
                Movable.OnRespawn(player);
            }
            else if (svPlayer.svManager.spawnLocations.Count > 0)
            {
                Transform spawn = svPlayer.svManager.spawnLocations.GetRandom().transform;
                svPlayer.SvReset(spawn.position, spawn.rotation, spawn.parent.GetSiblingIndex());
            }
            else
            {
                svPlayer.ResetOriginal();
            }

            svPlayer.SetStance(StanceIndex.Stand);
            svPlayer.ResetAI();
        }
    }
}
