/*
 * Tests the client's extras: the expression evaluator reached through client.Cl.Compiler, the
 * browser overlay, and the Discord activity. Each test builds a GameClient in this process, and
 * some join a batch-mode single-player GameProcess first. Frames are driven with RunUntil or
 * Host.Frame, and private state is read through ClientDriver.Field. The overlay tests play the
 * page by queueing EventPackets on the browser's input comm server, and they read the commands the
 * browser sent from its output comm server.
 */
using System;
using System.IO;
using System.Security;
using LanvaTor.Client.CEF;
using LanvaTor.Client.DiscordSDK;
using LanvaTor.Client.UI;
using MessageLibrary;
using UnityEngine;
using Xunit;

namespace LanvaTor.Tests
{
    public class ClientExtrasTests
    {
        [Fact]
        public void EvaluatorRunsExpressionsOverTheClient()
        {
            // The using declaration disposes the client when the test ends, so each test starts
            // from a fresh GameClient.
            using var client = new GameClient();
            var compiler = client.Cl.Compiler;
            // The evaluator resolves the name manager to the client's own manager, so the result
            // must equal that manager's Version.
            Assert.Equal(client.manager.Version, compiler.Eval("manager.Version"));
            // Assert.Same checks that clManager yields the very ClManager instance the client
            // holds, and not just an equal value.
            Assert.Same(client.Cl, compiler.Eval("clManager"));
        }

        [Theory]
        [InlineData("System.Environment.Exit(0)")]
        [InlineData("typeof(int)")]
        [InlineData("manager.GetType()")]
        [InlineData("Application.Quit()")]
        [InlineData("new LanvaTor.Client.Expression.SemanticValidator()")]
        public void EvaluatorRefusesWhatTheListsRefuse(string expression)
        {
            using var client = new GameClient();
            // Every expression in the data reaches something the evaluator refuses: a process
            // exit, type inspection, quitting the application, or constructing the validator
            // itself.
            Assert.Throws<SecurityException>(() => client.Cl.Compiler.Eval(expression));
            // cached as refused
            Assert.Throws<SecurityException>(() => client.Cl.Compiler.Eval(expression));
        }

        [Fact]
        public void ExpressionThatOnceThrewRunsLater()
        {
            using var client = new GameClient();
            var name = client.manager.name;
            client.manager.name = "x";
            // With the name "x", int.Parse fails inside the evaluation, and the failure surfaces
            // wrapped in an AggregateException.
            Assert.Throws<AggregateException>(() => client.Cl.Compiler.Eval("int.Parse(manager.name)"));
            client.manager.name = "42";
            // The same expression text now succeeds with "42", so a run-time failure is not
            // remembered the way refusals are.
            Assert.Equal(42, client.Cl.Compiler.Eval("int.Parse(manager.name)"));
            // This restores the name read at the start, so the client keeps its original value.
            client.manager.name = name;
        }

        [Fact]
        public void OverlayNavigatesAndAnswersThePage()
        {
            // The server's httpPort forms the address the overlay is expected to navigate to.
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            client.Join(server, "Tester");
            var browser = WebBrowser.Instance;
            // Sent is read once and then checked on every frame, so the test sees the commands as
            // the browser writes them.
            var sent = ClientDriver.Field<OutputCommServer>(browser, "outCommServer").Sent;
            // On timeout the message lists every command sent, plus the client log, to show where
            // the browser went instead.
            Assert.True(client.RunUntil(() => sent.Contains($"navigate http://127.0.0.1:{server.httpPort}/public/cef/"), 5), string.Join("\n", sent) + client.Log);

            var page = ClientDriver.Field<InputCommServer>(browser, "inCommServer");
            // The order matters: the EXECUTE_LOCAL rename is queued before the RETURN_RESULT
            // query, so the returned text already contains "Renamed".
            page.Enqueue(new EventPacket { eventObject = new ClientEvent { eventType = ClientEventType.EXECUTE_LOCAL, arg1 = "player.name = \"Renamed\"" } });
            page.Enqueue(new EventPacket { eventObject = new ClientEvent { eventType = ClientEventType.RETURN_RESULT, arg1 = "player.username + \" \" + player.name" } });
            // The expected answer is the username passed to Join, followed by the name set by the
            // first packet.
            Assert.True(client.RunUntil(() => sent.Contains("return \"Tester Renamed\""), 5), string.Join("\n", sent));
        }

        /// <summary>
        /// The page's EXECUTE_SERVER (event name, JSON arguments) is the server's TriggerEvent:
        /// the plugin's handler of that name answers.
        /// </summary>
        [Fact]
        public void OverlayRaisesAServerEvent()
        {
            // WithEventPlugin equips the server with the plugin whose "greet" handler writes the
            // chat line checked below.
            var server = PluginTests.WithEventPlugin(new GameProcess()).Start("-batchmode -singleplayer");
            using var client = new GameClient();
            client.Join(server, "Tester");
            var page = ClientDriver.Field<InputCommServer>(WebBrowser.Instance, "inCommServer");
            // The event name is arg1 and the JSON arguments are arg2, and the JSON is expected
            // verbatim in the chat line.
            page.Enqueue(new EventPacket { eventObject = new ClientEvent { eventType = ClientEventType.EXECUTE_SERVER, arg1 = "greet", arg2 = "{\"from\":\"page\"}" } });
            Assert.True(client.RunUntil(() => client.Log.Contains("[CHAT] greeted with {\"from\":\"page\"}"), 10), client.Log + server.Output);
        }

        /// <summary>
        /// A browser process that cannot start (not executable here) leaves the client playing: offline
        /// play joins, and no frame or the quit fails on the missing channels.
        /// </summary>
        [Fact]
        public void OverlayThatCannotStartLeavesTheClientPlaying()
        {
            var game = new GameProcess();
            // Leaving only the user-read bit removes execute permission, so starting the browser
            // process fails.
            File.SetUnixFileMode(game.Path_("CEF/SharedPluginServer.exe"), UnixFileMode.UserRead);
            // The Offline driver joins a single-player game and then quits the program, so the
            // program exiting means the whole offline path ran.
            ClientMenuTests.StartClient(game, nameof(ClientDriver.Offline));
            Assert.True(game.WaitForExit(90), game.Output);
            Assert.Contains("[CEF] Failed to Start CEF", game.Output);
            Assert.Contains("[DRIVER] In game", game.Output);
            // The missing browser channels must not lead to null dereferences during frames or
            // while quitting.
            Assert.DoesNotContain("NullReferenceException", game.Output);
        }

        [Fact]
        public void DiscordShowsMenuBuilderAndGame()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            // The lambda reads the private activityManager field again on every call, so each
            // assertion sees the latest activity.
            Func<global::Discord.Activity> activity = () => ClientDriver.Field<global::Discord.ActivityManager>(DiscordController.Instance, "activityManager").LastActivity;
            Assert.Equal("In Main Menu", activity().Details);

            client.Join(server, "Tester");
            // After a direct Join, Details carries the username and State names the connection
            // type.
            Assert.Equal("Playing as Tester", activity().Details);
            Assert.Equal("Direct Connection", activity().State);

            client.Cl.ReloadGame();
            // ReloadGame may stop at the feedback prompt or go straight to the main menu, and both
            // show the main-menu activity.
            Assert.True(client.RunUntil(() => client.Cl.currentMenu is MainMenu || client.Cl.currentMenu is FeedbackMenu));
            Assert.Equal("In Main Menu", activity().Details);
            // The Builder prefab is registered with Host.scenes before scene 1 is loaded, and a
            // single Host.Frame is enough for the activity to change.
            Host.scenes.Add(() => UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/Builder")));
            UnityEngine.SceneManagement.SceneManager.LoadScene(1);
            Host.Frame();
            Assert.Equal("In World Builder", activity().Details);
        }
    }
}
