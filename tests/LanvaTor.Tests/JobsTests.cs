/*
 * Jobs, offenses, jailing and the NPC pools are exercised through the game's client joined to a
 * fresh single-player server, with a bare peer as a second human where one is needed. The shared
 * helpers are also used by other test classes. Npc waits for an active NPC of a job, and Second
 * logs a raw peer in and waits until the client sees that player. Each test then walks to the
 * NPCs, which keep moving, sends actions by opcode and polls until the client shows the outcome.
 */
using System.IO;
using System.Linq;
using LanvaTor.Client.UI;
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Required;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using UnityEngine.UI;
using Xunit;

namespace LanvaTor.Tests
{
    /// <summary>
    /// Jobs, crime and the NPC pools, seen by the game's client joined to the single-player server.
    /// </summary>
    public class JobsTests
    {
        /// <summary>An NPC of the job that the client sees, once it has arrived.</summary>
        internal static ShPlayer Npc(GameClient client, JobIndex job)
        {
            ShPlayer npc = null;
            // The assignment inside the condition keeps the first enabled NPC of that job, and
            // waiting ends once it is non-null.
            Assert.True(client.RunUntil(() => npc = EntityCollections.NPCs.FirstOrDefault(x => x && x.isActiveAndEnabled && x.job != null && x.job.jobIndex == job)), client.Log);
            return npc;
        }

        /// <summary>
        /// Send carries one entity ID reliably to the server.
        /// </summary>
        private static void Send(GameClient client, ReceiveOpcodes opcode, int id) =>
            client.Cl.SendToServer(Channel.Reliable, (byte)opcode, id);

        /// <summary>A second player on a bare peer (steamID "OFF" as every single-player session), once the client sees it.</summary>
        internal static ShPlayer Second(GameClient client, GameProcess server, RawPlayer raw, string username)
        {
            // The peer's connection must come up within 10 seconds before logging in.
            Assert.True(client.RunUntil(() => raw.Service(ENet.EventType.Connect), 10));
            // The login sends the client's own version and the "OFF" ID, then the player is
            // registered under the given name.
            raw.Send(ReceiveOpcodes.Login, client.manager.Version, "OFF", new byte[0]);
            raw.Send(ReceiveOpcodes.RegisterPlayer, (byte)0, username, new byte[0], (byte)0, new byte[0], false);
            ShPlayer seen = null;
            // Waiting ends only when a human with that name is seen and the peer is still
            // serviced.
            Assert.True(client.RunUntil(() => (seen = EntityCollections.Humans.FirstOrDefault(x => x && x.username == username)) && raw.Service(ENet.EventType.Connect)), client.Log + server.Output);
            return seen;
        }

        [Fact]
        public void GetJobGivesTheJobAndItsItemsAndAnOffenseMakesThePlayerWanted()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Officer");
            var police = Npc(client, JobIndex.Police);

            LivingWorldTests.WalkTo(client, police.GetPosition, 2f, () => Send(client, ReceiveOpcodes.GetJob, police.ID));
            // These are the items of the police job's first rank, and each must be carried in at
            // least its listed count.
            var items = client.manager.jobInfo[(int)JobIndex.Police].rankItems[0].items;
            Assert.True(client.RunUntil(() => player.job.jobIndex == JobIndex.Police
                && items.All(x => player.MyItemCount(x.item.index) >= x.count)), client.Log);

            // both NPCs walk their waypoints: each is acted on within reach
            LivingWorldTests.WalkTo(client, police.GetPosition, 2f, () => Send(client, ReceiveOpcodes.QuitJob, police.ID));
            var citizen = Npc(client, JobIndex.Citizen);
            LivingWorldTests.WalkTo(client, citizen.GetPosition, 2f, () => Send(client, ReceiveOpcodes.HandsUp, citizen.ID));
            // Putting a citizen's hands up records one intimidation offense and gives wanted level
            // 1.
            Assert.True(client.RunUntil(() => player.job.jobIndex == JobIndex.Citizen && player.wantedLevel == 1 && player.offenses.Count == 1), client.Log);
            // Quitting the police job also took its handcuffs away.
            Assert.Equal(0, player.MyItemCount(client.manager.handcuffs.index));
            Assert.Equal(CrimeIndex.Intimidation, Assert.Single(player.offenses).crimeIndex);
        }

        [Fact]
        public void PooledNpcsStartWithTheirPoolsJobAndItems()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            client.Join(server, "Watcher");
            var pools = client.manager.svManager.randomInfo;
            var npcs = EntityCollections.NPCs.Where(x => x && x.isActiveAndEnabled);
            // The NPCs query is lazy and re-evaluated on every poll, and waiting lasts until at
            // least the sum of all pool sizes is active.
            Assert.True(client.RunUntil(() => npcs.Count() >= pools.Sum(x => x.poolSize)), client.Log);

            foreach (var pool in pools)
            {
                // Each pool's job has exactly its pool size of NPCs.
                Assert.Equal(pool.poolSize, npcs.Count(x => x.job.jobIndex == pool.jobIndex));
            }
            var shirt = "PoliceShirt".GetPrefabIndex();
            Assert.All(npcs.Where(x => x.job.jobIndex == JobIndex.Police), x => Assert.Contains(x.curWearables, w => w && w.index == shirt));
        }

        [Fact]
        public void TheCrimeMenuShowsTheSentenceAndWantedPlayersCannotJoinLawEnforcement()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Suspect");
            var citizen = Npc(client, JobIndex.Citizen);
            LivingWorldTests.WalkTo(client, citizen.GetPosition, 2f, () => Send(client, ReceiveOpcodes.HandsUp, citizen.ID));
            // The intimidated citizen holds the surrender item and the player is wanted.
            Assert.True(client.RunUntil(() => player.wantedLevel > 0 && citizen.curEquipable && citizen.curEquipable.index == client.manager.surrender.index), client.Log);

            Send(client, ReceiveOpcodes.ShowCrimes, player.ID);
            Assert.True(client.RunUntil(() => client.Cl.currentMenu is CrimeMenu), client.Log);
            var crime = Crime.crimes[CrimeIndex.Intimidation];
            var texts = client.Cl.currentMenu.GetComponentsInChildren<Text>().Select(x => x.text).ToList();
            Assert.Contains("$" + crime.fine, texts);
            // The sentence is shown as minutes and seconds, so a jail time of 90 would appear as 1
            // and 30 in the time format.
            Assert.Contains(string.Format(Util.timeFormat, (int)crime.jailtime / 60, (int)crime.jailtime % 60), texts);

            client.Cl.currentMenu.CloseMenu();
            var police = Npc(client, JobIndex.Police);
            LivingWorldTests.WalkTo(client, police.GetPosition, 2f, () => Send(client, ReceiveOpcodes.GetJob, police.ID));
            // A wanted player asking for the police job is refused and stays a citizen.
            Assert.True(client.RunUntil(() => client.Log.Contains("Wanted players cannot join law enforcement")), client.Log);
            Assert.Equal(JobIndex.Citizen, player.job.jobIndex);
        }

        [Fact]
        public void RestrainedNpcsAreRestrictedDrugTestedAndFreedButNotJailedWithoutCrimes()
        {
            var server = new GameProcess();
            // This groups file puts every user in an Admin group with every permission.
            File.WriteAllText(server.Path_("groups.json"), "[{\"Name\": \"Admin\", \"Users\": [\"*\"], \"Permissions\": [\"*\"]}]");
            server.Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Sheriff");
            var citizen = Npc(client, JobIndex.Citizen);
            // This drug test comes before the player is police. Exactly one "tested negative" line
            // later shows that it produced no result.
            Send(client, ReceiveOpcodes.DrugTest, citizen.ID);
            // the NPCs walk off along their waypoints: the employer is asked on reaching it (8 m), and the
            // restrained suspect, who stands, is walked up to for the rest (freeing needs 3 m)
            var police = Npc(client, JobIndex.Police);
            LivingWorldTests.WalkTo(client, police.GetPosition, 2f, () => Send(client, ReceiveOpcodes.GetJob, police.ID));
            bool Holds(string item) => citizen.curEquipable && citizen.curEquipable.index == item.GetPrefabIndex();

            Send(client, ReceiveOpcodes.Restrain, citizen.ID);
            // Becoming police and restraining the citizen leaves it holding the restrained item.
            Assert.True(client.RunUntil(() => player.job.jobIndex == JobIndex.Police && Holds("Restrained")), client.Log);
            LivingWorldTests.WalkTo(client, citizen.GetPosition, 2f);
            Send(client, ReceiveOpcodes.Restrict, citizen.ID);
            Assert.True(client.RunUntil(() => Holds("Restricted")), client.Log);
            Send(client, ReceiveOpcodes.Unrestrict, citizen.ID);
            // Unrestricting returns the citizen from the restricted item to the restrained one.
            Assert.True(client.RunUntil(() => Holds("Restrained")), client.Log);
            // nothing makes a player intoxicated here: only the police's test runs, and it is negative
            Send(client, ReceiveOpcodes.DrugTest, citizen.ID);
            Assert.True(client.RunUntil(() => client.Log.Contains("tested negative")), client.Log);
            Assert.Single(client.Log.Split('\n'), x => x.Contains("tested negative"));
            Send(client, ReceiveOpcodes.PlaceInJail, citizen.ID);
            // Jailing is refused because the citizen has no crimes.
            Assert.True(client.RunUntil(() => client.Log.Contains("has no crimes")), client.Log);
            Send(client, ReceiveOpcodes.Free, citizen.ID);
            // Freeing gives the citizen its hands back, and none of these actions made the player
            // wanted.
            Assert.True(client.RunUntil(() => Holds("Hands")), client.Log);
            Assert.Equal(0, player.wantedLevel);
        }

        [Fact]
        public void APlayerWithCrimesIsJailedAsPrisonerForItsSentenceAndReleased()
        {
            var server = new GameProcess().WithAdmin().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Suspect");
            var raw = new RawPlayer(server.offlinePort);
            var officer = Second(client, server, raw, "Officer");
            // Until services the peer on every poll and waits 30 seconds unless told otherwise.
            bool Until(System.Func<bool> condition, int seconds = 30) => client.RunUntil(() => raw.Service(ENet.EventType.Connect) && condition(), seconds);
            // The finally puts the local time scale back to 1 even when an assertion fails after
            // the speed-up.
            try
            {
                Send(client, ReceiveOpcodes.HandsUp, Npc(client, JobIndex.Citizen).ID);
                Assert.True(Until(() => player.wantedLevel == 1), client.Log);

                // the officer (an admin, to restrain) joins the police at one of its NPCs and jails the suspect beside it
                var police = Npc(client, JobIndex.Police);
                // The steps run in order: the officer joins the police beside its NPC, moves to
                // the suspect, restrains it, then jails it.
                raw.Send(ReceiveOpcodes.Teleport, police.ID);
                raw.Send(ReceiveOpcodes.GetJob, police.ID);
                raw.Send(ReceiveOpcodes.Teleport, player.ID);
                raw.Send(ReceiveOpcodes.Restrain, player.ID);
                raw.Send(ReceiveOpcodes.PlaceInJail, player.ID);
                var jail = Assert.Single(client.manager.jails);
                // The suspect becomes a prisoner standing within 1 m of the map's single jail.
                Assert.True(Until(() => player.job.jobIndex == JobIndex.Prisoner && player.DistanceSqr(jail) < 1f), client.Log + server.Output);
                var sentence = (int)Crime.crimes[CrimeIndex.Intimidation].jailtime;
                Assert.True(Until(() => client.Log.Contains("[CLT] Jailed for " + sentence + " seconds"), 5), client.Log);
                Assert.Equal(JobIndex.Police, officer.job.jobIndex);
                // Jailing clears the wanted level and the offenses and lifts the restraint.
                Assert.Equal(0, player.wantedLevel);
                Assert.Empty(player.offenses);
                Assert.False(player.IsRestrained());

                // released when the sentence is served (ten times faster)
                raw.Send(ReceiveOpcodes.Timescale, 10f);
                var watch = System.Diagnostics.Stopwatch.StartNew();
                Assert.True(Until(() => player.job.jobIndex == JobIndex.Citizen, 20), client.Log);
                // At ten times speed the wait is bounded: with a 120 s sentence it must last
                // between 10 and 60 seconds.
                Assert.InRange(watch.Elapsed.TotalSeconds, sentence / 10f - 2, sentence / 2f);
                // the message travels on another channel than the job: it may come a frame later
                Assert.True(Until(() => client.Log.Contains("[CLT] Released from jail"), 5), client.Log);
                // On release the player is moved more than 1 m away from the jail.
                Assert.True(player.DistanceSqr(jail) > 1f);
            }
            finally
            {
                UnityEngine.Time.timeScale = 1f;
            }
        }
    }
}
