using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LanvaTor.Client.UI;
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using LiteDB;
using UnityEngine.UI;
using Xunit;

namespace LanvaTor.Tests
{
    public class ConsoleTests
    {
        /// <summary>
        /// The single-player server in a terminal of its own (script(1) gives it one): what it prints
        /// goes to output, and the cursor position it asks for (ESC[6n) is answered as a terminal does.
        /// </summary>
        private static Process StartOnTerminal(GameProcess game, StringBuilder output)
        {
            var info = new ProcessStartInfo("script", "-qfec \"dotnet LanvaTor.dll -batchmode -singleplayer\" /dev/null")
            {
                WorkingDirectory = game.folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            info.Environment["XDG_DATA_HOME"] = game.Path_("persistent");
            var process = Process.Start(info);
            new Thread(() =>
            {
                var buffer = new char[4096];
                int n;
                while ((n = process.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
                {
                    var text = new string(buffer, 0, n);
                    lock (output) output.Append(text);
                    for (int i = text.IndexOf("\x1b[6n"); i >= 0; i = text.IndexOf("\x1b[6n", i + 1))
                    {
                        Type(process, "\x1b[10;1R");
                    }
                }
            }) { IsBackground = true }.Start();
            return process;
        }

        private static void Type(Process process, string keys)
        {
            lock (process)
            {
                process.StandardInput.Write(keys);
                process.StandardInput.Flush();
            }
        }

        [Fact]
        public void SaveAndExitTypedOnTheServerTerminal()
        {
            var game = new GameProcess();
            var output = new StringBuilder();
            var server = StartOnTerminal(game, output);
            using var client = new GameClient();
            Assert.True(client.RunUntil(() => { lock (output) return output.ToString().Contains("[SRV] Ready to serve clients"); }, 60), output.ToString());
            Assert.True(client.Connect(game.offlinePort) && client.Register("Tester"), client.Log + "\nSERVER:\n" + output);

            var saved = DateTime.Now.AddSeconds(-1);
            Type(server, "save\r");
            // the server's terminal output may come after the client's message
            Assert.True(client.RunUntil(() => { lock (output) return client.Log.Contains("[CLT] Saving server status...") && output.ToString().Contains("Saving game.."); }, 10), output.ToString());

            Type(server, "exit\r");
            Assert.True(server.WaitForExit(20000), output.ToString());
            Assert.True(SpinWait.SpinUntil(() => { lock (output) return output.ToString().Contains("Exiting.."); }, 10000), output.ToString());
            var file = Directory.GetFiles(game.Path_("persistent"), "users.db", SearchOption.AllDirectories).Single();
            using var db = new LiteDatabase($"Filename={file};ReadOnly=true");
            var user = db.GetCollection("users").FindAll().Single(x => x["Character"]["Username"] == "Tester");
            Assert.True(user["LastUpdated"].AsDateTime >= saved);
        }

        /// <summary>A line typed on the server terminal reaches the plugins' console handlers.</summary>
        [Fact]
        public void ConsoleLineReachesThePlugins()
        {
            var game = PluginTests.WithEventPlugin(new GameProcess());
            var output = new StringBuilder();
            var server = StartOnTerminal(game, output);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (output) return output.ToString().Contains("[SRV] Ready to serve clients"); }, 60000), output.ToString());
                // a peer keeps the single-player server up: without one it quits 5 s after it is ready
                var keep = new RawPlayer(game.offlinePort);
                Assert.True(SpinWait.SpinUntil(() => keep.Service(ENet.EventType.Connect), 10000), output.ToString());
                Type(server, "hello plugins\r");
                Assert.True(SpinWait.SpinUntil(() => { lock (output) return output.ToString().Contains("[EVENTTEST] console: hello plugins"); }, 10000), output.ToString());
                // the keys are not echoed before the input line that the console draws ("hello plugin", then "hello plugins")
                lock (output) Assert.DoesNotContain("shello plugins", Regex.Replace(output.ToString(), @"\x1b\[[0-9;]*[A-Za-z]", ""));
            }
            finally
            {
                server.Kill(true);
            }
        }

        [Fact]
        public void EditedGroupsAndServerInfoAreReloaded()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            client.Join(server, "Tester");
            // the default groups grant no save permission: the packet is ignored
            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.SaveAll);
            client.Run(2);
            Assert.DoesNotContain("Saving server status...", client.Log);

            File.WriteAllText(server.Path_("groups.json"), "[{\"Name\":\"Default\",\"Users\":[\"*\"],\"Permissions\":[\"lanvator.save\"]}]");
            File.WriteAllText(server.Path_("server_info.txt"), "Edited while running");
            client.Run(1);
            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.SaveAll);
            Assert.True(client.RunUntil(() => client.Log.Contains("[CLT] Saving server status..."), 10), server.Output);
            client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.RequestServerInfo);
            Assert.True(client.RunUntil(() => client.Cl.currentMenu is ServerInfoMenu, 10));
            Assert.Equal("Edited while running", ClientDriver.Field<Text>(client.Cl.currentMenu, "infoText").text);
        }

        /// <summary>
        /// Lines typed on the HUD's chat line (the global and local chat keys, then submit; cancel drops
        /// the line) are shown sanitized, and limited.
        /// </summary>
        [Fact]
        public void ChatIsShownSanitizedAndLimited()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            client.Join(server, "Tester");
            foreach (var (key, line, end) in new[] { (InputType.GlobalChat, "<b>all</b>", InputType.Submit), (InputType.LocalChat, "dropped", InputType.Cancel), (InputType.LocalChat, "near", InputType.Submit) })
            {
                client.Press(key);
                client.Cl.HUD.chatInput.text = line;
                client.Press(end);
            }
            var chat = ClientDriver.Field<Text>(client.Cl.HUD, "chatText");
            Assert.True(client.RunUntil(() => chat.text.Contains("Tester: near") && chat.text.Contains("Tester: <<b></b>b>all<<b></b>/b>"), 10), client.Log);
            Assert.DoesNotContain("dropped", chat.text);
            Assert.Null(client.Cl.currentMenu);

            // eight lines in 20 s: the ninth is refused
            for (var i = 3; i <= 9; i++)
            {
                client.Cl.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.GlobalChatMessage, "line " + i);
            }
            Assert.True(client.RunUntil(() => client.Log.Contains("[CLT] Chat limit reached, wait a moment"), 10), client.Log);
            client.Run(1);
            Assert.Contains("Tester: line 8", chat.text);
            Assert.DoesNotContain("Tester: line 9", chat.text);
        }

        /// <summary>
        /// Global chat reaches every player; local chat only the players near the sender: not one
        /// who went in at the apartment's door.
        /// </summary>
        [Fact]
        public void GlobalChatReachesEveryoneAndLocalOnlyThoseNear()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            client.Join(server, "Talker");
            var other = new RawPlayer(server.offlinePort);
            var listener = other.Join(client, "Listener");
            Assert.True(listener, client.Log + server.Output);
            // its packets flow once the server has its Loaded: the permissions come then
            Assert.True(client.RunUntil(() => other.Received(SendOpcodes.Permissions).Any(), 10), server.Output);

            bool Heard(SendOpcodes opcode, string text) => other.Received(opcode).Any(r => r.ReadString() == "Talker: " + text);
            void Say(ReceiveOpcodes opcode, string text) => client.Cl.SendToServer(Channel.Reliable, (byte)opcode, text);
            Say(ReceiveOpcodes.GlobalChatMessage, "to all");
            Say(ReceiveOpcodes.LocalChatMessage, "to near");
            Assert.True(client.RunUntil(() => Heard(SendOpcodes.GlobalChatMessage, "to all") && Heard(SendOpcodes.LocalChatMessage, "to near"), 10), server.Output);

            other.Send(ReceiveOpcodes.EnterDoor, EntityCollections.Entities.OfType<ShApartment>().First().ID);
            // moved inside: the world outside goes from its view (and it from this client's, so its place is not seen here)
            Assert.True(client.RunUntil(() => other.Received(SendOpcodes.DeactivateEntity).Any(), 10), server.Output);
            Say(ReceiveOpcodes.LocalChatMessage, "inside?");
            Say(ReceiveOpcodes.GlobalChatMessage, "everywhere");
            Assert.True(client.RunUntil(() => Heard(SendOpcodes.GlobalChatMessage, "everywhere"), 10), server.Output);
            client.Run(1);
            Assert.False(Heard(SendOpcodes.LocalChatMessage, "inside?"));
        }

        /// <summary>
        /// While the voice key is held the client sends what its microphone records, 16-bit samples,
        /// to the players near; released, nothing more. What a near player says plays from him, and
        /// the HUD shows him speaking.
        /// </summary>
        [Fact]
        public void VoiceIsSentWhileTheKeyIsHeldAndPlayedFromTheSpeaker()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Speaker");
            var other = new RawPlayer(server.offlinePort);
            var listener = other.Join(client, "Listener");
            Assert.True(listener, client.Log + server.Output);
            Assert.True(client.RunUntil(() => other.Received(SendOpcodes.Permissions).Any(), 10), server.Output);

            // the speaker, then the data's size: 2 bytes a sample
            int Heard() => other.Received(SendOpcodes.VoiceChat).Count(r => r.ReadInt32() == player.ID && r.ReadInt32() % 2 == 0);
            client.Key(InputType.VoiceChat, true);
            Assert.True(client.RunUntil(() => Heard() >= 3, 10), client.Log + server.Output);
            client.Key(InputType.VoiceChat, false);
            client.Run(1);
            var heard = Heard();
            client.Run(1);
            Assert.Equal(heard, Heard());

            var said = new short[] { 0, 1000, -2000, short.MaxValue, -short.MaxValue };
            other.Send(ReceiveOpcodes.VoiceChat, said.SelectMany(BitConverter.GetBytes).ToArray());
            Assert.True(client.RunUntil(() => ClientDriver.Field<Text>(client.Cl.HUD, "speakerText").text == "Listener", 10), client.Log + server.Output);
            var source = listener.clPlayer.voiceSource;
            var played = new float[said.Length];
            Assert.True(source.isPlaying && source.clip.samples == said.Length && source.clip.GetData(played, 0));
            Assert.Equal(said.Select(x => x / (float)short.MaxValue), played);
        }
    }
}
