/*
 * Starts a single-player game copy with the event plugin and a file in its www folder, then checks
 * over HTTP on the copy's own port that /public/ serves it, a missing file gives 404, the overlay
 * page answers, and the plugin's /eventtest/ route serves the same file.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using Xunit;

// The frame loop's host (UnityEngine.Host) is one per process: tests that run it go one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanvaTor.Tests
{
    public class HttpTests
    {
        [Fact]
        public void ServerServesTheWwwFolderUnderPublicAndWhatPluginsAdd()
        {
            var game = PluginTests.WithEventPlugin(new GameProcess());
            File.WriteAllText(game.Path_("www/hello.txt"), "hello from www");
            game.Start("-batchmode -singleplayer");
            // Polls every 100 ms, at most 300 times (30 s), for the ready line; reaching the limit
            // is not itself a failure.
            for (int i = 0; i < 300 && !game.Output.Contains("Ready to serve clients"); i++) Thread.Sleep(100);

            using var http = new HttpClient();
            var found = http.GetAsync($"http://127.0.0.1:{game.httpPort}/public/hello.txt").Result;
            var missing = http.GetAsync($"http://127.0.0.1:{game.httpPort}/public/nothing.txt").Result;
            // the overlay's page (Paths.publicHttpCef)
            var overlay = http.GetAsync($"http://127.0.0.1:{game.httpPort}/public/cef/").Result;
            // a plugin's HttpServer.Setup extends the same server
            Assert.Equal("hello from www", http.GetStringAsync($"http://127.0.0.1:{game.httpPort}/eventtest/hello.txt").Result);

            Assert.Equal("hello from www", found.Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.Equal(HttpStatusCode.OK, overlay.StatusCode);
            // True only if the program ends by itself within 60 s; otherwise it is killed and its
            // output becomes the failure message.
            Assert.True(game.WaitForExit(60), game.Output);
        }
    }
}
