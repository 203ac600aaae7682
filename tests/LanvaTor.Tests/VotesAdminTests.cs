/*
 * Tests of votes and of the admin permissions. The kick-vote test builds managers and players in
 * the test process as inactive components, links them by hand, and gives the target a real ENet
 * loopback connection so it has an IP to refuse. The other tests run a game server process and act
 * through the client's menus and buttons as a user would, or send opcodes directly, with RawPlayer
 * connections as the other player. Permissions change mid-test by rewriting groups.json, which the
 * server reads again, so those tests repeat an action until it takes effect.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ENet;
using LanvaTor.Client.Buttons;
using LanvaTor.Client.UI;
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Required;
using LanvaTor.Utility;
using LanvaTor.Utility.Missions;
using LanvaTor.Utility.Networking;
using LanvaTor.Utility.Votes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace LanvaTor.Tests
{
    public class VotesAdminTests
    {
        /// <summary>
        /// Deactivates the object before AddComponent, so Unity does not call the component's Awake
        /// or Start and only the fields the test sets are used.
        /// </summary>
        private static T Inactive<T>() where T : Component
        {
            var gameObject = new GameObject(typeof(T).Name);
            gameObject.SetActive(false);
            return gameObject.AddComponent<T>();
        }

        /// <summary>The server's side of a real connection from this machine.</summary>
        private static Peer ConnectedPeer(ENet.Host server, ENet.Host client)
        {
            Library.Initialize();
            // Binding to port 0 lets the OS choose a free port; it is read and the socket freed so
            // the ENet server can take it.
            var udp = new System.Net.Sockets.UdpClient(0);
            var address = new Address { Port = (ushort)((System.Net.IPEndPoint)udp.Client.LocalEndPoint).Port };
            udp.Dispose();
            address.SetHost("127.0.0.1");
            // Up to 4 peers on the server and 1 on the client.
            server.Create(address, 4);
            client.Create(null, 1);
            client.Connect(address);
            // Up to 500 rounds, each servicing both hosts with a 1 ms timeout, until the server
            // reports the Connect event.
            for (int i = 0; i < 500; i++)
            {
                client.Service(1, out _);
                if (server.Service(1, out var e) > 0 && e.Type == ENet.EventType.Connect)
                {
                    return e.Peer;
                }
            }
            throw new TimeoutException("No connection");
        }

        [Fact]
        public void KickVoteNeedsFourYesAndMoreYesThanNoThenRefusesTheIP()
        {
            // The inactive components do not set up their links, so the two managers are joined
            // both ways here.
            var manager = Inactive<ShManager>();
            var svManager = Inactive<SvManager>();
            manager.svManager = svManager;
            svManager.manager = manager;
            var target = Inactive<ShPlayer>();
            target.svPlayer = Inactive<SvPlayer>();
            using ENet.Host server = new ENet.Host(), client = new ENet.Host();
            // A real connection gives the target a loopback IP for kickedConnections to record.
            target.svPlayer.connection = ConnectedPeer(server, client);
            var vote = new VoteKick(manager, VoteIndex.Kick, null) { player = target };
            var ip = target.svPlayer.connection.IP;

            // Clears both vote lists, fills them with fresh players numbered from 1 (yes voters
            // first), ends the vote, and reports whether the target's IP is now over the kick
            // limit.
            bool Kicks(int yes, int no)
            {
                svManager.votedYes.Clear();
                svManager.votedNo.Clear();
                for (int i = 0; i < yes + no; i++)
                {
                    var voter = Inactive<ShPlayer>();
                    voter.ID = i + 1;
                    (i < yes ? svManager.votedYes : svManager.votedNo).Add(voter);
                }
                vote.EndVote();
                return svManager.kickedConnections.OverLimit(ip);
            }

            // 3 yes is under the four needed; 4 yes against 4 no is not more yes than no; 4
            // against 3 kicks. The order matters, because once the IP is recorded it stays over
            // the limit for later calls.
            Assert.False(Kicks(3, 0));
            Assert.False(Kicks(4, 4));
            Assert.True(Kicks(4, 3));
        }

        /// <summary>
        /// Runs the first action with this translation whose test is absent or passes; First throws
        /// InvalidOperationException if none matches.
        /// </summary>
        private static void Act(ClActionable button, Translation translation)
        {
            button.actions.First(a => a.translation == translation && (a.testMethod == null || a.testMethod())).actionMethod();
        }

        [Fact]
        public void MissionVoteOfAJoinedClientStartsBattleRoyaleAfterTenSecondsUntilItsLastPlayerDies()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            client.Join(server, "Voter");

            // Players list → Missions → Battle Royale's start-vote action
            client.Cl.ShowMenu(ClientDriver.Field<PlayersMenu>(client.Cl, "playersMenu"));
            ((PlayersMenu)client.Cl.currentMenu).MissionsMenu();
            // The button at index 1 is taken to be Battle Royale, as the vote text asserted below
            // confirms.
            void StartVote() => Act(client.Cl.currentMenu.GetComponentsInChildren<ClMissionButton>()[1], ClManager.missionButtonButtons.startVote);
            StartVote();

            VoteMissionPanel panel = null;
            // The panel is assigned inside the condition; Unity's bool conversion of a component
            // is false while it is missing, and a yes count starting with "1" means the voter's
            // own yes was counted.
            Assert.True(client.RunUntil(() => (panel = client.Cl.uiRect.GetComponentInChildren<VoteMissionPanel>()) && ClientDriver.Field<Text>(panel, "yesResult").text.StartsWith("1")), client.Log);
            // Timed from when the vote shows, so the start after 10 seconds lands within 9 to 15.
            var watch = Stopwatch.StartNew();
            Assert.Equal("Battle Royale", ClientDriver.Field<Text>(panel, "voteText").text);

            // one yes, no no: the mission starts when the 10 s are up, with its death zone
            Assert.True(client.RunUntil(() => client.Cl.uiRect.GetComponentInChildren<Counter>() && EntityCollections.Entities.OfType<ShDeathZone>().Any(), 20), client.Log + server.Output);
            Assert.InRange(watch.Elapsed.TotalSeconds, 9, 15);

            client.Cl.ShowMissionsMenu();
            StartVote();
            // A second vote started in the same minute must be refused.
            Assert.True(client.RunUntil(() => client.Log.Contains("[CLT] Only one vote per minute"), 10), client.Log);

            // the last participant dies: the mission ends, its count and zone go
            client.Cl.ShowPauseMenu();
            ((PauseMenu)client.Cl.currentMenu).Suicide();
            // The wait passes only when both the counter and the death zone are gone.
            Assert.True(client.RunUntil(() => !client.Cl.uiRect.GetComponentInChildren<Counter>() && !EntityCollections.Entities.OfType<ShDeathZone>().Any(), 10), client.Log + server.Output);
        }

        [Fact]
        public void AdminKickFromThePlayersMenuRefusesTheIP()
        {
            var server = new GameProcess().WithAdmin().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            client.Join(server, "Admin");
            var target = new RawPlayer(server.offlinePort);
            Assert.True(client.RunUntil(() => target.Service(ENet.EventType.Connect), 10));
            // Logs in with the client's own Version so it is accepted, then registers as "Target".
            target.Send(ReceiveOpcodes.Login, client.manager.Version, "OFF", new byte[0]);
            target.Send(ReceiveOpcodes.RegisterPlayer, (byte)0, "Target", new byte[0], (byte)0, new byte[0], false);

            // Players list → the target's button → Kick → reason → Kick
            ClPlayerButton button = null;
            // The players menu is reopened on each poll so its buttons reflect the current list,
            // and the kick permission flag arrives separately from the server.
            Assert.True(client.RunUntil(() =>
            {
                target.Service(ENet.EventType.Connect);
                client.Cl.ShowMenu(ClientDriver.Field<PlayersMenu>(client.Cl, "playersMenu"));
                button = client.Cl.currentMenu.GetComponentsInChildren<ClPlayerButton>().FirstOrDefault(b => b.playerInfo.player.username == "Target");
                return button && client.Cl.hasKickPermission;
            }, 20), client.Log + server.Output);
            Act(button, ClManager.playerButtonButtons.kick);
            var menu = (PlayerKickMenu)client.Cl.currentMenu;
            // The reason input is private, so it is filled through ClientDriver.Field before Kick.
            ClientDriver.Field<InputField>(menu, "reasonInput").text = "test";
            menu.Kick();
            Assert.True(client.RunUntil(() => target.Service(ENet.EventType.Disconnect), 10), server.Output);
            Assert.Equal(DisconnectTypes.Kicked, target.data);

            // A new connection from the same IP is dropped at once with the Kicked code.
            var again = new RawPlayer(server.offlinePort);
            Assert.True(client.RunUntil(() => again.Service(ENet.EventType.Disconnect), 10), server.Output);
            Assert.Equal(DisconnectTypes.Kicked, again.data);
        }

        [Fact]
        public void TimescaleIsRefusedWithoutTheGroupPermissionAndAppliedWithIt()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            client.Join(server, "Admin");
            // Time.timeScale is global to the test process, so it is set back to 1 in finally even
            // if an assertion fails.
            try
            {
                // the default group grants only the vote start (the flags come once the world is loaded)
                Assert.True(client.RunUntil(() => client.Cl.hasVoteStartPermission, 10));
                Assert.False(client.Cl.hasKickPermission || client.Cl.hasBanPermission || client.Cl.hasTeleportPermission);

                void SendTimescale()
                {
                    client.Cl.ShowAdminMenu();
                    ((AdminMenu)client.Cl.currentMenu).Timescale();
                    var menu = (TimescaleMenu)client.Cl.currentMenu;
                    menu.inputField.text = "4";
                    menu.SendTimescale();
                }
                SendTimescale();
                Assert.True(client.RunUntil(() => client.Log.Contains("[CLT] No Permission"), 10), client.Log);
                // The refused request must leave the time scale at 1.
                Assert.Equal(1f, Time.timeScale);

                // the single-player account (steamID "OFF") made an admin in groups.json, read again by the server
                server.WithAdmin();
                // Up to 10 tries of 2 seconds each, because the server picks up groups.json again
                // on its own schedule.
                for (int i = 0; i < 10 && Time.timeScale != 4f; i++)
                {
                    SendTimescale();
                    client.RunUntil(() => Time.timeScale == 4f, 2);
                }
                Assert.Equal(4f, Time.timeScale);
            }
            finally
            {
                Time.timeScale = 1f;
            }
        }

        [Fact]
        public void BanTeleportRemoveJobAndStopServerAreRefusedWithoutTheGroupPermissionAndDoneWithIt()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Admin");
            var raw = new RawPlayer(server.offlinePort);
            // A second account "Target", joined through the raw connection, is used as the target
            // of ban and job removal.
            var other = JobsTests.Second(client, server, raw, "Target");
            // Each poll also services raw, and the wait needs both its Connect and the condition;
            // it defaults to 30 seconds.
            bool Until(Func<bool> condition, int seconds = 30) => client.RunUntil(() => raw.Service(ENet.EventType.Connect) && condition(), seconds);
            void Send(ReceiveOpcodes opcode, params object[] args) => client.Cl.SendToServer(Channel.Reliable, (byte)opcode, args);
            var police = JobsTests.Npc(client, JobIndex.Police);

            // the default group grants none of them (both players are "OFF" in single player)
            Send(ReceiveOpcodes.Ban, other.ID, "test");
            Send(ReceiveOpcodes.Teleport, police.ID);
            Send(ReceiveOpcodes.RemoveJob, other.ID);
            client.Cl.ShowAdminMenu();
            ((AdminMenu)client.Cl.currentMenu).StopServer();
            // Exactly four refusals, one each for ban, teleport, remove job and stop server.
            Assert.True(Until(() => client.Log.Split('\n').Count(x => x.Contains("[CLT] No Permission")) == 4), client.Log);

            // granted one by one to "OFF", read again by the server: Teleport to a police NPC, so its job can be taken
            File.WriteAllText(server.Path_("groups.json"), "[{\"Name\": \"Admin\", \"Users\": [\"OFF\"], \"Permissions\": [\"lanvator.ban\", \"lanvator.teleport\", \"lanvator.removejob\", \"lanvator.stopserver\"]}]");
            // Retries the teleport until the player is within 2 units (squared distance 4) of the
            // police NPC.
            for (int i = 0; i < 10 && player.DistanceSqr(police) > 4f; i++)
            {
                Send(ReceiveOpcodes.Teleport, police.ID);
                Until(() => player.DistanceSqr(police) <= 4f, 2);
            }
            Assert.True(player.DistanceSqr(police) <= 4f, client.Log);
            Send(ReceiveOpcodes.GetJob, police.ID);
            Assert.True(Until(() => player.job.jobIndex == JobIndex.Police), client.Log);

            // Target now holds the permission and takes the player's job away, which shows up as
            // Citizen again.
            raw.Send(ReceiveOpcodes.RemoveJob, player.ID);
            Assert.True(Until(() => player.job.jobIndex == JobIndex.Citizen && client.Log.Contains("[CLT] Job removed by Target")), client.Log);

            // banned: disconnected, and the account's login refused after
            raw.Send(ReceiveOpcodes.Ban, player.ID, "cheating");
            // The player object goes away once the ban disconnects the client.
            Assert.True(Until(() => !client.Player), client.Log);
            Assert.Contains("[CLT] Disconnected: " + DisconnectTypes.disconnectMessages[DisconnectTypes.Banned], client.Log);
            // After the disconnect the client shows either the main menu or a feedback menu, which
            // is closed to reach the main menu.
            Assert.True(Until(() => client.Cl.currentMenu is MainMenu || client.Cl.currentMenu is FeedbackMenu), client.Log);
            (client.Cl.currentMenu as FeedbackMenu)?.ShowMainMenu();
            Assert.True(client.Connect(server.offlinePort), client.Log);
            ((RegisterMenu)client.Cl.currentMenu).Login();
            Assert.True(Until(() => client.Log.Contains("[CLT] You're currently banned - cheating")), client.Log);
            // The banned login must leave the client without a player.
            Assert.False(client.Player);

            raw.Send(ReceiveOpcodes.StopServer);
            // The condition is always false, so this runs 1 second to let the stop request reach
            // the server.
            Until(() => false, 1);
            Assert.True(server.WaitForExit(20), server.Output);
        }

        [Fact]
        public void ARaceVotedWithoutDriversDisqualifiesTheVoterAndCancelsItself()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            client.Join(server, "Walker");
            var race = client.manager.missions.OfType<Race>().Single();
            // The vote is started directly on the client's race mission while the voter is on
            // foot.
            race.StartVote();
            Assert.True(client.RunUntil(() => client.Log.Contains("[CHAT] No valid participants, race cancelled"), 20), client.Log + server.Output);
            // The voter is disqualified because they have no valid vehicle, which leaves the race
            // with no participants.
            Assert.Contains("[CHAT] You're disqualified for an invalid vehicle", client.Log);
        }
    }
}
