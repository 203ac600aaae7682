using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Managers;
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
            /// <summary>
        /// A plugin of these tests, built from source into Plugins/: /where answers where the
        /// server has the player, /day and /reset set and reset API.Server.World.Environment.
        /// </summary>
        private const string pluginSource = @"
using System;
using System.Collections.Generic;
using System.Globalization;
using LanvaTor.API;
using LanvaTor.API.Types;
using LanvaTor.Entities;

public class WorldTest : Plugin
{
    public WorldTest() { Info = new PluginInfo(""WorldTest"", ""worldtest"", new PluginAuthor(""Tests"")); }
}

public class WorldTestCommands : IScript
{
    public WorldTestCommands()
    {
        var commands = LanvaTor.API.API.Instance.Commands;
        commands.Add(new Command(""Where"", new List<string> { ""where"" }, new Action<ShPlayer>(
            p => p.SendChatMessage(""at "" + p.GetPosition().x.ToString(""F1"", CultureInfo.InvariantCulture) + "" in "" + p.GetPlaceIndex(), true)), null));
        commands.Add(new Command(""Day"", new List<string> { ""day"" }, new Action<ShPlayer, float>((p, f) => Server.World.Environment.DayFraction = f), null));
        commands.Add(new Command(""Reset"", new List<string> { ""reset"" }, new Action<ShPlayer>(p => Server.World.Environment.Reset()), null));
    }
}";

        /// <summary>The single-player server with the test plugin, its commands granted to "OFF".</summary>
        private static GameProcess ServerWithPlugin(Action<GameProcess> setup = null)
        {
            var server = new GameProcess().WithPlugin("WorldTest", pluginSource).WithAdmin();
            setup?.Invoke(server);
            return server.Start("-batchmode -singleplayer");
        }

        /// <summary>A line typed on the HUD's global chat line and submitted.</summary>
        private static void Chat(GameClient client, string line)
        {
            client.Press(InputType.GlobalChat);
            client.Cl.HUD.chatInput.text = line;
            client.Press(InputType.Submit);
        }

        /// <summary>The server's answer to /where is the client's own place.</summary>
        private static void AssertServerHasPlayerWhereTheClientHas(GameClient client, GameProcess server)
        {
            client.Run(1);
            var x = client.Player.GetPosition().x.ToString("F1", System.Globalization.CultureInfo.InvariantCulture);
            Chat(client, "/where");
            Assert.True(client.RunUntil(() => client.Log.Contains($"[CHAT] at {x} in {client.Player.GetPlaceIndex()}"), 10), x + client.Log + server.Output);
        }

        private static void Act(LanvaTor.Client.Buttons.ClActionable target, Translation label) =>
            target.actions.Single(x => x.translation == label && (x.testMethod?.Invoke() ?? true)).actionMethod();

        /// <summary>
        /// Sprinting west with the forward and fast keys (the input, which moves the player on its own
        /// client and goes to the server): the server follows, the car at the spawn vanishes once the player
        /// leaves the 8 sectors (of 20 units) each way around it, and appears again on the way back.
        /// </summary>
        [Fact]
        public void WalkingMovesThePlayerOnTheServerAndEntitiesBySector()
        {
            var server = ServerWithPlugin();
            using var client = new GameClient();
            var player = client.Join(server, "Walker");
            var car = client.Entity<ShTransport>(seconds: 10);
            Assert.True(car.gameObject.activeSelf);

            void WalkTo(float x)
            {
                var direction = Mathf.Sign(x - player.GetPosition().x);
                player.SetRotation(Quaternion.LookRotation(Vector3.right * direction));
                client.Key(InputType.Forward, true);
                client.Key(InputType.Fast, true);
                Assert.True(client.RunUntil(() => (player.GetPosition().x - x) * direction >= 0f, 40));
                client.Key(InputType.Forward, false);
                client.Key(InputType.Fast, false);
            }
            WalkTo(-165f);
            AssertServerHasPlayerWhereTheClientHas(client, server);
            Assert.True(client.RunUntil(() => !car.gameObject.activeSelf, 5), client.Log + server.Output);
            WalkTo(-155f);
            Assert.True(client.RunUntil(() => car.gameObject.activeSelf, 5), client.Log + server.Output);
        }

        /// <summary>
        /// A second player's client sees the first one where the server has him: after he walks 4 m
        /// (8 reports a second, as his client sends them), after a jump (up, then landed again) and
        /// after a teleport beside the watcher.
        /// </summary>
        [Fact]
        public void OthersSeeAPlayerWalkJumpAndTeleport()
        {
            var server = new GameProcess().WithoutNpcs().WithAdmin().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Watcher");
            var raw = new RawPlayer(server.offlinePort);
            var walker = raw.Join(client, "Walker");
            Assert.True(walker, client.Log + server.Output);
            bool Until(Func<bool> condition) => client.RunUntil(() => raw.Service(ENet.EventType.Connect) && condition(), 10);

            var start = walker.GetPosition();
            for (int i = 1; i <= 8; i++)
            {
                raw.Send(ReceiveOpcodes.UpdatePlayer, start + Vector3.forward * (i * 0.5f), walker.GetRotation());
                var clock = Stopwatch.StartNew();
                Until(() => clock.ElapsedMilliseconds >= 125);
            }
            Assert.True(Until(() => (walker.GetPosition() - start - Vector3.forward * 4f).sqrMagnitude < 0.01f), $"{walker.GetPosition()}\n{client.Log}{server.Output}");

            raw.Send(ReceiveOpcodes.Jump);
            Assert.True(Until(() => walker.GetPosition().y > 0.2f), $"{walker.GetPosition()}");
            Assert.True(Until(() => Mathf.Abs(walker.GetPosition().y) < 0.01f), $"{walker.GetPosition()}");

            raw.Send(ReceiveOpcodes.Teleport, player.ID);
            Assert.True(Until(() => (walker.GetPosition() - player.GetPosition() - player.GetPositionT().right).sqrMagnitude < 0.01f), $"{walker.GetPosition()}");
        }

        /// <summary>
        /// The apartment door (previewed by a non-owner) leads into the interior linked to it,
        /// another place, where the outside entities vanish; the interior door leads back.
        /// </summary>
        [Fact]
        public void EnteringTheApartmentDoorLeadsInsideAndBack()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Visitor");
            var apartment = client.Entity<ShApartment>(seconds: 10);
            var car = client.Entity<ShTransport>(seconds: 10);

            Act(apartment.clEntity, ClManager.apartmentButtons.preview);
            Assert.True(client.RunUntil(() => player.GetPlaceIndex() == 1 && !car.gameObject.activeSelf, 10), client.Log + server.Output);
            var inside = EntityCollections.Entities.OfType<ShDoor>().Single(x => x.GetPlaceIndex() == 1);
            Assert.True(inside.gameObject.activeSelf);

            Act(inside.clEntity, ClManager.doorButtons.enter);
            Assert.True(client.RunUntil(() => player.GetPlaceIndex() == 0 && car.gameObject.activeSelf, 10), client.Log + server.Output);
            Assert.True(player.Distance(apartment) < 2f);
        }

        /// <summary>
        /// A car (not for sale here) is mounted in its driver seat; driving moves it for the server
        /// too (the rider follows the seat there); dismounting leaves it.
        /// </summary>
        [Fact]
        public void MountingDrivingAndDismountingACar()
        {
            var server = ServerWithPlugin(s => File.WriteAllText(s.Path_("Maps/Default.bpm"),
                File.ReadAllText(s.Path_("Maps/Default.bpm")).Replace("\"forSale\":true", "\"forSale\":false")));
            using var client = new GameClient();
            var player = client.Join(server, "Driver");
            var car = client.Entity<ShTransport>(seconds: 10);

            Act(car.clEntity, ClManager.mountableButtons.mount);
            Assert.True(client.RunUntil(() => player.curMount == car && player.IsDriving(), 10), client.Log + server.Output);
            car.SetPosition(car.GetPosition() + Vector3.left);
            AssertServerHasPlayerWhereTheClientHas(client, server);

            player.clPlayer.DismountAction();
            Assert.True(client.RunUntil(() => !player.curMount, 10), client.Log + server.Output);
        }

        /// <summary>
        /// A plugin's environment setter reaches the clients, and a client that joins later gets
        /// it too; Reset returns them to the default cycle.
        /// </summary>
        [Fact]
        public void EnvironmentSetByAPluginReachesClientsUntilReset()
        {
            var server = ServerWithPlugin();
            using var client = new GameClient();
            client.Join(server, "Weather");
            // Keeps the single-player server up between the client's visits.
            var raw = new RawPlayer(server.offlinePort);
            Assert.True(client.RunUntil(() => raw.Service(ENet.EventType.Connect), 10));
            static bool Custom() => !SceneManager.Instance.defaultEnvironment && SceneManager.Instance.dayFraction == 0.25f;

            Chat(client, "/day 0.25");
            Assert.True(client.RunUntil(Custom, 10), client.Log + server.Output);
            client.Leave();
            Assert.True(client.Connect(server.offlinePort) && client.Register("Later"), client.Log);
            Assert.True(client.RunUntil(() => raw.Service(ENet.EventType.Connect) && Custom(), 10), client.Log + server.Output);

            Chat(client, "/reset");
            Assert.True(client.RunUntil(() => SceneManager.Instance.defaultEnvironment && SceneManager.Instance.dayFraction != 0.25f, 10), client.Log);
        }
    }
}
