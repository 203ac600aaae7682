using System;
using System.IO;
using System.Linq;
using LanvaTor.Client.UI;
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace LanvaTor.Tests
{
    /// <summary>
    /// Missions as players run them: the game's client starts the mission vote, a second player on a bare
    /// peer votes yes, and after the 10 s vote the server runs the mission until it ends.
    /// </summary>
    public class MissionTests
    {
        /// <summary>Frames (the second player's peer serviced) until the condition holds.</summary>
        private static bool Until(GameClient client, RawPlayer raw, Func<bool> condition, int seconds = 30) =>
            client.RunUntil(() => raw.Service(ENet.EventType.Connect) && condition(), seconds);

        /// <summary>The client starts the vote on that mission and the second player votes yes.</summary>
        private static void Vote(GameClient client, RawPlayer raw, string mission)
        {
            client.manager.missions.Single(x => x.name == mission).StartVote();
            VoteMissionPanel panel = null;
            Assert.True(Until(client, raw, () => (panel = client.Cl.uiRect.GetComponentInChildren<VoteMissionPanel>()) && ClientDriver.Field<Text>(panel, "yesResult").text.StartsWith("1")), client.Log);
            raw.Send(ReceiveOpcodes.VoteYes);
            Assert.True(Until(client, raw, () => ClientDriver.Field<Text>(panel, "yesResult").text.StartsWith("2")), client.Log);
        }

        /// <summary>The players-left count the client shows, null when none.</summary>
        private static string Count(GameClient client)
        {
            var counter = client.Cl.uiRect.GetComponentInChildren<Counter>();
            return counter ? ClientDriver.Field<Text>(counter, "counterText").text : null;
        }

        /// <summary>What the second player was paid: the money item added to its own inventory.</summary>
        private static bool Paid(GameClient client, RawPlayer raw, int amount) =>
            raw.Received(SendOpcodes.TransferItem).Any(r => r.ReadByte() == DeltaInv.AddToMe && r.ReadInt32() == client.manager.money.index && r.ReadInt32() == amount);

        [Fact]
        public void LastManStandingPaysTheLastPlayerAlive()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            client.Join(server, "Loser");
            var raw = new RawPlayer(server.offlinePort);
            Assert.True(raw.Join(client, "Survivor"), client.Log + server.Output);
            Vote(client, raw, "Last Man Standing");
            Assert.True(Until(client, raw, () => Count(client) == "2 Left"), client.Log + server.Output);

            client.Cl.ShowPauseMenu();
            ((PauseMenu)client.Cl.currentMenu).Suicide();
            // the pay reaches the winner's peer, the chat line the client's: either may come first
            Assert.True(Until(client, raw, () => Count(client) == null && Paid(client, raw, 3000) && client.Log.Contains("[CHAT] Survivor has won Last Man Standing"), 10), client.Log + server.Output);
        }

        /// <summary>Drunken Prison Brawl is Prison Brawl with every participant drunk.</summary>
        [Fact]
        public void DrunkenPrisonBrawlJailsEveryoneDrunkAndSendsTheWinnerBackToASpawn()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Brawler");
            var raw = new RawPlayer(server.offlinePort);
            Assert.True(raw.Join(client, "Drunk"), client.Log + server.Output);
            var jail = client.manager.jails.Single().GetPosition();
            Vote(client, raw, "Drunken Prison Brawl");
            Assert.True(Until(client, raw, () => Count(client) == "2 Left" && player.DistanceSqr(jail) < 4f && player.effects[EffectIndex.Intoxicated].active), client.Log + server.Output);

            raw.Send(ReceiveOpcodes.Suicide);
            Assert.True(Until(client, raw, () => Count(client) == null && player.DistanceSqr(jail) > 100f, 10), client.Log + server.Output);
        }

        /// <summary>
        /// Two drivers of wheeled cars race; the second player drives its car along its own markers, sending the
        /// positions a client sends (the server takes a move of about a unit from a body at rest), and wins.
        /// </summary>
        [Fact]
        public void RaceSpawnsTheDriversAndPaysTheFirstThroughAllCheckpoints()
        {
            var server = new GameProcess();
            int policeCar = "PoliceCar".GetPrefabIndex(), green = "GreenCheckpoint".GetPrefabIndex(), red = "RedCheckpoint".GetPrefabIndex();
            // two wheeled cars beside the spawn (the map's own car is a plain transport)
            foreach (var x in new[] { -4, 4 })
            {
                File.AppendAllText(server.Path_("Maps/Default.bpm"), "{\"index\":" + policeCar + ",\"placeIndex\":0,\"position\":{\"x\":" + x
                    + ",\"y\":0,\"z\":" + x + "},\"rotation\":{\"x\":0,\"y\":0,\"z\":0,\"w\":1}}\n");
            }
            server.WithoutNpcs().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Slow");
            var raw = new RawPlayer(server.offlinePort);
            var other = raw.Join(client, "Rider");
            Assert.True(other, client.Log + server.Output);
            ShWheeled[] cars = null;
            Assert.True(Until(client, raw, () => (cars = EntityCollections.Entities.OfType<ShWheeled>().Where(x => x.index == policeCar).ToArray()).Length == 2), client.Log);
            // the second driver's seat shows in the race: only drivers take part
            raw.Send(ReceiveOpcodes.MountPrimary, cars[1].ID);
            cars[0].clEntity.actions.Single(x => x.translation == ClManager.mountableButtons.mount && (x.testMethod?.Invoke() ?? true)).actionMethod();
            Assert.True(Until(client, raw, () => player.IsDriving()), client.Log + server.Output);

            Vote(client, raw, "Race");
            // what the second player is told: its markers (AddEntity: index, position) and its car's start (Relocate)
            (int index, Vector3 position)[] markers = null;
            Vector3 position = default;
            void Markers() => markers = raw.Received(SendOpcodes.AddEntity).Select(r => (r.ReadInt32(), r.ReadVector3())).Where(m => m.Item1 == green || m.Item1 == red).ToArray();
            Assert.True(Until(client, raw, () =>
            {
                Markers();
                var relocated = raw.Received(SendOpcodes.Relocate).Where(r => r.ReadInt32() == cars[1].ID).Select(r => r.ReadVector3()).ToList();
                position = relocated.LastOrDefault();
                return relocated.Any() && markers.Any();
            }, 20), client.Log + server.Output);
            Assert.True(client.RunUntil(() => client.Player.DistanceSqr(position) < 30 * 30, 5), client.Log);

            for (int checkpoint = 1; checkpoint <= 25; checkpoint++)
            {
                var target = markers.Last().position;
                target.y = position.y;
                while (position != target)
                {
                    position = Vector3.MoveTowards(position, target, 1f);
                    raw.Send(ReceiveOpcodes.UpdateTransport, position, Quaternion.identity);
                }
                Assert.True(Until(client, raw, () => { Markers(); return markers.Length > checkpoint || client.Log.Contains("[CHAT] Race finished!"); }, 10), client.Log + server.Output);
            }
            Assert.Equal(25, markers.Length);
            Assert.Equal(red, markers.Last().index);
            Assert.True(Until(client, raw, () => client.Log.Contains("[CHAT] Rider has won the Race!") && Paid(client, raw, 3000), 10), client.Log + server.Output);
        }
    }
}
