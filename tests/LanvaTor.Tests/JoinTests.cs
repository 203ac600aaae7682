/*
 * Integration tests that start a real game server process, drive a client against it, and check
 * joining, logging in again after a restart, the refusals (short name, whitelist, ban, wrong
 * version) and leaving followed by the connection limit. Each test builds a GameProcess, edits its
 * files (map, settings, whitelist, users database) where needed before Start, then joins with a
 * GameClient. RunUntil polls a condition for up to the given seconds, and the logs are passed as
 * assertion messages so a failure shows what happened. RawPlayer connections send opcodes directly
 * or keep the single-player server up while the client comes and goes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ENet;
using LanvaTor.Client.UI;
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Server.LiteDB.Models;
using LanvaTor.Utility.Jobs;
using LanvaTor.Utility.Networking;
using LiteDB;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace LanvaTor.Tests
{
    public class JoinTests
    {
        /// <summary>
        /// Reads the HUD's private moneyText field by reflection, so tests can wait on the shown
        /// money; if the field is renamed, GetField yields null and the call throws
        /// NullReferenceException.
        /// </summary>
        private static string Money(GameClient client) =>
            ((Text)typeof(HUD).GetField("moneyText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client.Cl.HUD)).text;

        [Fact]
        public void RegisteredPlayerSpawnsWithStartMoneyAndSeesTheWorld()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Tester");

            // The money reaching $1000 is the signal that the spawn has reached the client; the
            // job, equipable, position and entity checks below rely on it having arrived.
            Assert.True(client.RunUntil(() => Money(client) == "$1000", 10), client.Log);
            Assert.IsType<Citizen>(player.job);
            Assert.Equal("Hands", player.curEquipable.name);
            Assert.Equal(Vector3.zero, player.GetPosition()); // the map's SpawnLocation
            Assert.Contains(EntityCollections.Entities, e => e is ShTransport);
            // The server's join line carries the account id in brackets, "OFF" for the
            // single-player account.
            Assert.True(client.RunUntil(() => server.Output.Contains("[SRV] Tester joined (OFF)"), 10), server.Output);
        }

        [Fact]
        public void SavedAccountLogsInAfterTheServerRestarts()
        {
            // Created without starting so the map file can be edited first, since the server reads
            // it on start.
            var server = new GameProcess();
            // The spawn moved away from the prefab's own place; the saver may save (Admin group).
            var map = File.ReadAllLines(server.Path_("Maps/Default.bpm"));
            // Only the first map line is edited, and Replace changes nothing unless this JSON text
            // matches exactly; the position check at the end would then fail.
            map[0] = map[0].Replace("\"position\":{\"x\":0,\"y\":0,\"z\":0}", "\"position\":{\"x\":10,\"y\":0,\"z\":-3}");
            File.WriteAllLines(server.Path_("Maps/Default.bpm"), map);
            // WithAdmin must come before Start, because SaveAll from the admin menu needs the
            // Admin group.
            server.WithAdmin().Start("-batchmode -singleplayer");
            using (var client = new GameClient())
            {
                client.Join(server, "Saver");
                Assert.True(client.RunUntil(() => Money(client) == "$1000", 10));
                client.Cl.ShowAdminMenu();
                ((AdminMenu)client.Cl.currentMenu).SaveAll();
                Assert.True(client.RunUntil(() => client.Log.Contains("[CLT] Saving server status..."), 10));
                // Runs the client a little longer after the saving message, before the server is
                // killed.
                client.Run(1);
                // Killed: only what SaveAll wrote can survive.
                server.WaitForExit(0);
            }
            Assert.True(File.Exists(server.Path_("persistent/LanvaTor/users.db")));

            // Cleared under the same lock that guards the output buffer, so the checks below see
            // only the restarted run's lines.
            lock (server.output) server.output.Clear();
            // The same GameProcess restarts on the same folder, so the saved users.db and the
            // edited map are reused.
            server.Start("-batchmode -singleplayer");
            using var again = new GameClient();
            // Login rather than Join, because the account already exists in the saved database.
            Assert.True(again.WaitReady(server) && again.Connect(server.offlinePort), again.Log);
            Assert.True(again.Login(), again.Log + server.Output);
            Assert.True(again.RunUntil(() => Money(again) == "$1000", 10), again.Log);
            Assert.Equal("Saver", again.Player.username);
            // The spawn written into the edited map line must come back after the restart.
            Assert.Equal(new Vector3(10, 0, -3), again.Player.GetPosition());
        }

        [Fact]
        public void ShortNamesAndNamesOffTheWhitelistAreRefused()
        {
            var server = new GameProcess();
            // Parsed as JSON so that only the whitelist key changes and the other settings are
            // kept.
            var settings = JObject.Parse(File.ReadAllText(server.Path_("settings.json")));
            settings["whitelist"] = true;
            File.WriteAllText(server.Path_("settings.json"), settings.ToString());
            // An empty whitelist refuses every account at first.
            File.WriteAllText(server.Path_("whitelist.txt"), "");
            server.Start("-batchmode -singleplayer");
            using var client = new GameClient();
            Assert.True(client.WaitReady(server) && client.Connect(server.offlinePort), client.Log);

            // "Al" is two characters, under the minimum of 3 that the refusal message gives.
            Assert.False(client.Register("Al", 10));
            Assert.Contains("[CLT] Name cannot be registered (min length: 3, max: 16)", client.Log);
            // "Alice" is long enough, so this refusal comes from the whitelist alone.
            Assert.False(client.Register("Alice", 10));
            Assert.Contains("[CLT] You're currently not whitelisted", client.Log);
            // The list is read again at each try.
            File.WriteAllText(server.Path_("whitelist.txt"), "OFF\n");
            Assert.True(client.Register("Alice"), client.Log);
        }

        [Fact]
        public void BannedAccountIsRefused()
        {
            var server = new GameProcess();
            // LiteDB needs the folder to exist before it can create the file in it.
            Directory.CreateDirectory(server.Path_("persistent/LanvaTor"));
            using (var db = new LiteDatabase(server.Path_("persistent/LanvaTor/users.db")))
            {
                // Stamps the database with the driver's Version so the server takes it as its own.
                db.GetCollection<Setting>("settings").Insert(new Setting("version", LanvaTor.Server.LiteDB.Driver.Version));
                // The ban reason must show up in the client's refusal message below.
                db.GetCollection<User>("users").Insert(new User("OFF") { BanInfo = new BanInfo { IsBanned = true, Reason = "Cheating" } });
            }
            // Started only after the using block has closed the database file.
            server.Start("-batchmode -singleplayer");
            using var client = new GameClient();
            Assert.True(client.WaitReady(server) && client.Connect(server.offlinePort), client.Log);

            Assert.False(client.Login(10));
            Assert.Contains("[CLT] You're currently banned - Cheating", client.Log);
            // Registering under a new name is refused too, because the ban is on the account
            // "OFF".
            Assert.False(client.Register("Tester", 10));
        }

        [Fact]
        public void OtherVersionIsRefused()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            Assert.True(client.WaitReady(server));
            // Keeps the single-player server up once the refused peer has left, so that its disconnect is delivered.
            var keep = new RawPlayer(server.offlinePort);
            var raw = new RawPlayer(server.offlinePort);
            Assert.True(client.RunUntil(() => keep.Service(ENet.EventType.Connect) && raw.Service(ENet.EventType.Connect), 10));

            // Logs in with version "0.9", which the server must not accept, and an empty byte
            // array.
            raw.Send(ReceiveOpcodes.Login, "0.9", "OFF", new byte[0]);
            Assert.True(client.RunUntil(() => raw.Service(ENet.EventType.Disconnect), 10));
            // After a disconnect, raw.data holds the disconnect code sent by the server.
            Assert.Equal(DisconnectTypes.Incompatible, raw.data);
            Assert.True(client.RunUntil(() => server.Output.Contains("[SVR] Incompatible version connecting from"), 10), server.Output);
        }

        [Fact]
        public void LeavingRemovesThePlayerAndAFourthConnectionWithinAMinuteIsRefused()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            Assert.True(client.WaitReady(server));
            // Keeps the single-player server up between the client's visits.
            var raw = new RawPlayer(server.offlinePort);
            Assert.True(client.RunUntil(() => raw.Service(ENet.EventType.Connect), 10));

            client.Join(server, "First");
            client.Leave();
            // The wait ends only once raw is connected again and the server has logged that First
            // left.
            Assert.True(client.RunUntil(() => raw.Service(ENet.EventType.Connect) && server.Output.Contains("[SRV] First left"), 10));
            Assert.True(client.Connect(server.offlinePort) && client.Register("Second"), client.Log);
            // The condition always returns false, so this runs the full 2 seconds, servicing raw's
            // disconnect events meanwhile.
            client.RunUntil(() => { raw.Service(ENet.EventType.Disconnect); return false; }, 2);
            Assert.DoesNotContain(EntityCollections.Humans, p => p.username == "First");
            client.Leave();

            // Refused as the fourth connection within a minute, reported to the client as Invalid
            // User Data.
            Assert.False(client.Connect(server.offlinePort));
            Assert.Contains("[CLT] Disconnected: Invalid User Data", client.Log);
        }
    }
}
