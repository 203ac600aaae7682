using System.Diagnostics;
using System.IO;
using System.Linq;
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Required;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace LanvaTor.Tests
{
    /// <summary>
    /// The living world on the single-player server: fires, vaults, mines and territories placed
    /// in the map. The stand-in's raycasts hit nothing, so a hit is the one the client reports
    /// (CheckHit) as its hitscan does when its cast hits.
    /// </summary>
    public class LivingWorldTests
    {
        /// <summary>
        /// The single-player server, every permission granted to "OFF" (timescale), with what the
        /// test places in its own copy of the map appended to it.
        /// </summary>
        private static GameProcess Server(params string[] placed)
        {
            var server = new GameProcess().WithAdmin();
            File.AppendAllLines(server.Path_("Maps/Default.bpm"), placed.Select(x =>
                "{\"index\":" + x.Split(' ')[0].GetPrefabIndex() + ",\"placeIndex\":0,\"position\":{\"x\":" + x.Split(' ')[1] + ",\"y\":0,\"z\":" + x.Split(' ')[2] + "},\"rotation\":{\"x\":0,\"y\":0,\"z\":0,\"w\":1}}"));
            return server;
        }

        private static T WorldEntity<T>(GameClient client, System.Func<T, bool> which = null) where T : ShEntity =>
            client.Entity<T>(x => x.isWorldEntity && (which == null || which(x)), 10);

        private static void Act(LanvaTor.Client.Buttons.ClActionable target, Translation label) =>
            target.actions.Single(x => x.translation == label && (x.testMethod?.Invoke() ?? true)).actionMethod();

        /// <summary>Collects the item lying in the map near the spawn.</summary>
        private static int Collect(GameClient client, string name)
        {
            var index = name.GetPrefabIndex();
            Act(WorldEntity<ShItem>(client, x => x.index == index).clEntity, ClManager.entityButtons.collect);
            Assert.True(client.RunUntil(() => client.Player.HasItem(index), 10), client.Log);
            return index;
        }

        /// <summary>Collects the item lying in the map near the spawn and holds it.</summary>
        private static void Hold(GameClient client, string name)
        {
            var index = Collect(client, name);
            // refused while the hands are still being switched to
            Assert.True(client.RunUntil(() =>
            {
                client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.TrySetEquipable, index);
                return client.RunUntil(() => client.Player.curEquipable.index == index, 1);
            }, 10), client.Log);
        }

        /// <summary>Sprints (the forward and fast keys, as WorldTests) toward the target until within reach, and does there (if given) before stopping.</summary>
        internal static void WalkTo(GameClient client, System.Func<Vector3> target, float reach, System.Action there = null)
        {
            var player = client.Player;
            client.Key(InputType.Forward, true);
            client.Key(InputType.Fast, true);
            Assert.True(client.RunUntil(() =>
            {
                var to = target() - player.GetPosition();
                to.y = 0;
                if (to.magnitude <= reach) return true;
                player.SetRotation(Quaternion.LookRotation(to));
                return false;
            }, 40), client.Log);
            there?.Invoke();
            client.Key(InputType.Forward, false);
            client.Key(InputType.Fast, false);
            client.Run(1);
        }

        /// <summary>What the client's hitscan sends when its cast hits the target: aimed at it.</summary>
        private static void Hit(GameClient client, ShEntity target) =>
            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.CheckHit,
                Quaternion.LookRotation(target.GetOrigin() - client.Player.GetOrigin()), target.ID, (byte)0);

        /// <summary>
        /// A fire burns whoever stands in its radius every second; hits of the extinguisher (5 each
        /// on its 20 health) put it out and it leaves the clients.
        /// </summary>
        [Fact]
        public void FireBurnsWhoStandsInItAndTheExtinguisherPutsItOut()
        {
            var server = Server("Fire -20 -20", "Extinguisher -2 2").Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Fireman");
            var fire = WorldEntity<ShFire>(client);
            Hold(client, "Extinguisher");

            WalkTo(client, fire.GetPosition, 2f);
            Assert.True(client.RunUntil(() => player.health <= player.maxStat - 10f, 10), client.Log + server.Output);
            for (var i = 0; i < 4; i++) Hit(client, fire);
            Assert.True(client.RunUntil(() => !fire, 10), client.Log + server.Output);
        }

        /// <summary>
        /// The bomb set on the vault (5 s of work) is a crime and uses the bomb up; after the
        /// vault's timer it blows open and its blast kills the bomber standing 7 units away.
        /// </summary>
        [Fact]
        public void BombingTheVaultBlowsItOpen()
        {
            var server = Server("Vault 0 -7", "Bomb -2 -2").Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Bomber");
            var vault = WorldEntity<ShVault>(client);
            var bomb = Collect(client, "Bomb");

            Act(vault.clEntity, ClManager.vaultButtons.bomb);
            Assert.True(client.RunUntil(() => vault.vaultState == VaultState.Bombing, 10), client.Log + server.Output);
            Assert.False(player.HasItem(bomb));
            Assert.True(client.RunUntil(() => player.offenses.Any(x => x.crimeIndex == CrimeIndex.Bombing), 5), client.Log);

            Assert.True(client.RunUntil(() => vault.vaultState == VaultState.Open, 10), client.Log + server.Output);
            Assert.True(client.RunUntil(() => player.IsDead(), 5), client.Log + server.Output);
        }

        /// <summary>
        /// A shot mine goes off and its blast hurts the shooter 3 units away; a placed entity, it
        /// is back where it lay after the 60 s respawn delay (run at timescale 10).
        /// </summary>
        [Fact]
        public void AShotMineGoesOffAndIsPlacedAgain()
        {
            var server = Server("MineAP -6 6", "Pistol 2 -2").Start("-batchmode -singleplayer");
            using var client = new GameClient();
            try
            {
                var player = client.Join(server, "Sapper");
                var mine = WorldEntity<ShMineAP>(client);
                var where = mine.GetPosition();
                Hold(client, "Pistol");

                WalkTo(client, () => where, 3f);
                Hit(client, mine);
                Assert.True(client.RunUntil(() => !mine && player.health < player.maxStat, 10), client.Log + server.Output);

                client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Timescale, 10f);
                Assert.True(client.RunUntil(() => EntityCollections.Entities.OfType<ShMineAP>().Any(x => x && (x.GetPosition() - where).magnitude < 0.5f), 60), client.Log + server.Output);
            }
            finally
            {
                Time.timeScale = 1f;
            }
        }

        /// <summary>
        /// A green gangster killing a red one on the red territory starts a gang war, seen by the
        /// client; killing the two more defenders it needs gives the territory to the green gang.
        /// </summary>
        [Fact]
        public void KillingTheOwningGangWinsItsTerritoryInAGangWar()
        {
            // three defenders of the red gang: the first kill starts the war, two more win it
            var server = Server("Territory 20 -20", "Pistol 2 -2");
            var scene = JObject.Parse(File.ReadAllText(server.Path_("LanvaTor_Data/Resources/Scenes/Main.json")));
            scene.SelectToken("$..randomInfo[?(@.jobIndex == 'GangsterRed')].poolSize").Replace(3);
            File.WriteAllText(server.Path_("LanvaTor_Data/Resources/Scenes/Main.json"), scene.ToString());
            server.Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Greenie");
            var territory = WorldEntity<ShTerritory>(client);
            Assert.Equal(JobIndex.GangsterRed, territory.ownerIndex);

            var green = JobsTests.Npc(client, JobIndex.GangsterGreen);
            WalkTo(client, green.GetPosition, 5f, () => client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.GetJob, green.ID));
            Assert.True(client.RunUntil(() => player.job.jobIndex == JobIndex.GangsterGreen, 10), client.Log + server.Output);
            Hold(client, "Pistol");

            var reds = EntityCollections.NPCs.Where(x => x && x.isActiveAndEnabled && x.job?.jobIndex == JobIndex.GangsterRed).ToArray();
            Assert.Equal(3, reds.Length);
            foreach (var red in reds)
            {
                // the NPCs stand on their spawn point: aimed at from a few steps aside
                WalkTo(client, () => red.GetPosition() + Vector3.right * 4f, 0.5f);
                Assert.True(client.RunUntil(() => { Hit(client, red); return red.IsDead(); }, 10), client.Log + server.Output);
                if (red == reds[0])
                {
                    Assert.True(client.RunUntil(() => territory.attackerIndex == JobIndex.GangsterGreen, 5), client.Log + server.Output);
                }
            }
            Assert.True(client.RunUntil(() => territory.ownerIndex == JobIndex.GangsterGreen && territory.attackerIndex == JobIndex.Invalid, 5), client.Log + server.Output);
        }
    }
}
