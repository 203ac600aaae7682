using System.Diagnostics;
using LanvaTor.Entities;
using LanvaTor.Required;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using UnityEngine;
using Xunit;

namespace LanvaTor.Tests
{
    public class WorldTests
    {
        /// <summary>
        /// The pause menu's suicide: the server kills the player (health 0, stance Dead) and,
        /// after the 10 s respawn delay, brings it back standing with full health.
        /// </summary>
        [Fact]
        public void SuicideKillsAndRespawnsAfterTheDelay()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Tester");

            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Suicide);
            Assert.True(client.RunUntil(() => player.IsDead() && player.GetStanceIndex() == StanceIndex.Dead, 10), client.Log + server.Output);
            var died = Stopwatch.StartNew();

            Assert.True(client.RunUntil(() => !player.IsDead(), 20), client.Log + server.Output);
            Assert.InRange(died.Elapsed.TotalSeconds, 8, 13);
            Assert.Equal(player.maxStat, player.health);
            Assert.True(client.RunUntil(() => player.GetStanceIndex() == StanceIndex.Stand, 5));
        }

        /// <summary>
        /// A head hit counts double past any armour; a body hit loses the armour's share, except
        /// the world's own harm (DamageIndex.Null); a hit the client reported has no collider and
        /// is a body hit.
        /// </summary>
        [Fact]
        public void DamageByBodyPartAndArmor()
        {
            var player = new GameObject("Player").AddComponent<ShPlayer>();
            player.rotationT = new GameObject("Rotation").transform;
            player.rotationT.SetParent(player.transform, false);
            player.rotationT.localPosition = new Vector3(0, 1.6f, 0);
            player.armor = 0.3f;

            var head = new GameObject("Head").AddComponent<BoxCollider>();
            head.transform.position = new Vector3(0, 1.7f, 0);
            var leg = new GameObject("Leg").AddComponent<BoxCollider>();
            leg.transform.position = new Vector3(0, 0.5f, 0);

            Assert.Equal(HitboxIndex.Head, GameSource.Player.Hitbox(player, head));
            Assert.Equal(20f, GameSource.Player.BodyDamage(player, DamageIndex.Gun, 10f, head), 3);
            Assert.Equal(7f, GameSource.Player.BodyDamage(player, DamageIndex.Gun, 10f, leg), 3);
            Assert.Equal(7f, GameSource.Player.BodyDamage(player, DamageIndex.Explosion, 10f, null), 3);
            Assert.Equal(10f, GameSource.Player.BodyDamage(player, DamageIndex.Null, 10f, leg), 3);
        }
    }
}
