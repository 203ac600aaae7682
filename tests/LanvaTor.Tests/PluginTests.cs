using System;
using System.IO;
using System.Linq;
using LanvaTor.API;
using LanvaTor.API.Types;
using LanvaTor.Entities;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using LiteDB;
using UnityEngine;
using Xunit;

namespace LanvaTor.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// examples/ExamplePlugin dropped into Plugins/: the start log lists it, its start handler
        /// runs, and its /hello command runs for a player granted "example.hello" (single-player
        /// players are "OFF"), its arguments parsed or refused with the usage.
        /// </summary>
        [Fact]
        public void PluginIsListedHandlesTheStartAndRunsItsCommand()
        {
            var server = new GameProcess();
            File.Copy(Path.Combine(AppContext.BaseDirectory, "ExamplePlugin.dll"), server.Path_("Plugins/ExamplePlugin.dll"));
            File.WriteAllText(server.Path_("groups.json"), "[{\"Name\":\"Example\",\"Users\":[\"OFF\"],\"Permissions\":[\"example.hello\"]}]");
            server.Start("-batchmode -singleplayer");
            using var client = new GameClient();
            client.Join(server, "Tester");

            Assert.Contains("[SRV] Plugins (1):\nExamplePlugin\n", server.Output);
            Assert.Contains("[EXAMPLE] Started on Unconfigured Server", server.Output);
            foreach (var (line, answer) in new[]
            {
                ("/hello Tester good day", "[CHAT] Tester says good day"),
                ("/hello Nobody", "[CHAT] 'Nobody' is not a ShPlayer. Usage: /hello <target> [text]"),
                ("/hello", "[CHAT] Missing target. Usage: /hello <target> [text]"),
            })
            {
                client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.GlobalChatMessage, line);
                Assert.True(client.RunUntil(() => client.Log.Contains(answer), 10), client.Log + server.Output);
            }
        }

        /// <summary>
        /// A group grants its permissions (or "*", all) to the steamIDs it lists (or "*", everyone).
        /// </summary>
        [Fact]
        public void PermissionIsGrantedByAGroupListingThePlayer()
        {
            var go = new GameObject("Player");
            go.SetActive(false);
            var svPlayer = go.AddComponent<SvPlayer>();
            svPlayer.player = go.AddComponent<ShPlayer>();
            svPlayer.player.steamID = "7";
            GroupManager.Groups.Clear();
            GroupManager.Groups["Everyone"] = new Group { Users = { "*" }, Permissions = { "example.hello" } };
            GroupManager.Groups["Admin"] = new Group { Users = { "7" }, Permissions = { "*" } };
            GroupManager.Groups["Other"] = new Group { Users = { "8" }, Permissions = { "*" } };

            Assert.True(svPlayer.HasPermission("example.hello"));
            Assert.True(svPlayer.HasPermission("example.kick"));
            svPlayer.player.steamID = "9";
            Assert.True(svPlayer.HasPermission("example.hello"));
            Assert.False(svPlayer.HasPermission("example.kick"));
            Assert.False(svPlayer.HasPermission("other.hello"));
        }

        /// <summary>
        /// The default groups grant the example's command to no one: its sender is answered
        /// "No Permission" and the command does not run.
        /// </summary>
        [Fact]
        public void CommandWithoutItsPermissionAnswersNoPermission()
        {
            var server = new GameProcess();
            File.Copy(Path.Combine(AppContext.BaseDirectory, "ExamplePlugin.dll"), server.Path_("Plugins/ExamplePlugin.dll"));
            server.Start("-batchmode -singleplayer");
            using var client = new GameClient();
            client.Join(server, "Tester");
            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.GlobalChatMessage, "/hello Tester hi");
            Assert.True(client.RunUntil(() => client.Log.Contains("[CHAT] No Permission"), 10), client.Log + server.Output);
            client.Run(1);
            Assert.DoesNotContain("says hi", client.Log);
        }

        /// <summary>
        /// A player's CustomData (what plugins keep on it) is saved with the account and read back
        /// on login: a value the saved account holds comes back with it and is saved again.
        /// </summary>
        [Fact]
        public void CustomDataIsSavedWithTheAccountAndReadBackOnLogin()
        {
            var server = new GameProcess();
            File.WriteAllText(server.Path_("groups.json"), "[{\"Name\":\"Saver\",\"Users\":[\"OFF\"],\"Permissions\":[\"lanvator.save\"]}]");
            var file = server.Path_("persistent/LanvaTor/users.db");
            void PlayAndSave(bool login)
            {
                // the first run's "Ready" must not count for the second
                lock (server.output) server.output.Clear();
                server.Start("-batchmode -singleplayer");
                using var client = new GameClient();
                if (login)
                    Assert.True(client.WaitReady(server) && client.Connect(server.offlinePort) && client.Login(), client.Log + server.Output);
                else
                    client.Join(server, "Keeper");
                client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.SaveAll);
                Assert.True(client.RunUntil(() => client.Log.Contains("[CLT] Saving server status..."), 10), server.Output);
                client.Run(1);
                server.WaitForExit(0);
            }

            PlayAndSave(false);
            using (var db = new LiteDatabase($"Filename={file}"))
            {
                var users = db.GetCollection("users");
                var user = users.FindAll().Single();
                user["Character"]["CustomData"]["Data"]["level"] = 3;
                users.Update(user);
            }
            PlayAndSave(true);
            using var saved = new LiteDatabase($"Filename={file};ReadOnly=true");
            Assert.Equal(3, saved.GetCollection("users").FindAll().Single()["Character"]["CustomData"]["Data"]["level"].AsInt32);
        }

        /// <summary>
        /// A plugin of these tests: "greet" (a custom event) answers its sender with the JSON it
        /// came with, and a function key with its number; each console line is logged; the web server also serves www/ under /eventtest/.
        /// </summary>
        private const string eventPluginSource = @"
using System;
using LanvaTor.API;
using LanvaTor.API.Types;
using LanvaTor.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class EventTest : Plugin
{
    public EventTest() { Info = new PluginInfo(""EventTest"", ""eventtest""); }
}

public class EventTestHandlers : IScript
{
    public EventTestHandlers()
    {
        EventsHandler.Add(""greet"", new Action<ShPlayer, JToken>((p, args) => p.SendChatMessage(""greeted with "" + args.ToString(Formatting.None), true)));
        GameSourceHandler.Add(LanvaTor.API.Events.General.OnConsoleInput, new Action<string>(line => Debug.Log(""[EVENTTEST] console: "" + line)));
        GameSourceHandler.Add(LanvaTor.API.Events.Player.OnFunctionKey, new Action<ShPlayer, byte>((p, key) => p.SendChatMessage(""function key "" + key, true)));
        LanvaTor.Server.Http.HttpServer.Setup += (http, server) => EmbedIO.WebModuleContainerExtensions.WithStaticFolder(server, ""/eventtest/"", ""www"", true);
    }
}";

        /// <summary>The event plugin built from source into the game copy's Plugins/.</summary>
        internal static GameProcess WithEventPlugin(GameProcess server) => server.WithPlugin("EventTest", eventPluginSource);

        /// <summary>
        /// A client's TriggerEvent packet (event name, JSON arguments) reaches the plugin's handler
        /// of that name with its sender and the parsed arguments; a function key, its OnFunctionKey.
        /// </summary>
        [Fact]
        public void TriggerEventReachesThePluginsHandlerByName()
        {
            var server = WithEventPlugin(new GameProcess()).Start("-batchmode -singleplayer");
            using var client = new GameClient();
            client.Join(server, "Tester");
            // arguments that are not JSON: that event is dropped, and the server goes on
            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.TriggerEvent, "greet", "not json");
            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.TriggerEvent, "greet", "[\"there\", 2]");
            Assert.True(client.RunUntil(() => client.Log.Contains("[CHAT] greeted with [\"there\",2]"), 10), client.Log + server.Output);
            // F7 goes to the plugins' OnFunctionKey
            Input.SetKey(KeyCode.F7, true);
            client.RunUntil(() => true);
            Input.SetKey(KeyCode.F7, false);
            Assert.True(client.RunUntil(() => client.Log.Contains("[CHAT] function key 7"), 10), client.Log + server.Output);
        }

        private static void Typed(ShPlayer player, int count, float scale, SvSendType type, bool flag = true, string text = "none") { }

        /// <summary>
        /// The first argument is the player, each further one a word of its type (numbers with '.',
        /// enums by name in any case); missing words take the defaults; the last string takes the
        /// remaining words.
        /// </summary>
        [Fact]
        public void ArgumentsAreParsedByTheParameterTypes()
        {
            var parser = new ArgumentParser(new Action<ShPlayer, int, float, SvSendType, bool, string>(Typed).Method.GetParameters(), true);

            Assert.Equal(new object[] { null, 3, 1.5f, SvSendType.All, false, "a b c" },
                parser.GetParsedArguments(null, new[] { "3", "1.5", "all", "false", "a", "b", "c" }, "typed"));
            Assert.Equal(new object[] { null, 3, 1.5f, SvSendType.Self, true, "none" },
                parser.GetParsedArguments(null, new[] { "3", "1.5", "Self" }, "typed"));
        }
    }
}
