using System;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using LanvaTor.Managers;
using LanvaTor.Utility;
using UnityEngine;
using Xunit;

namespace LanvaTor.Tests
{
    public class MasterTests
    {
        /// <summary>
        /// The listing of a dedicated server, begun where the server begins it once the EULA is
        /// accepted (MasterLoopStarter): the master's address from the services stand-in, the
        /// server data over ENet, then the description; the stand-in's list shows both.
        /// </summary>
        [Fact]
        public void DedicatedServerIsListedWithItsDescription()
        {
            const int httpPort = 8198, masterPort = 5565;
            using var services = Process.Start(new ProcessStartInfo("dotnet", $"LanvaTor.Services.dll --http-port {httpPort} --master-port {masterPort}")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
            });
            // serving once it has said so: "[WEB] Listening ..." then "[MASTER] Listening ..."
            services.StandardOutput.ReadLine();
            services.StandardOutput.ReadLine();
            var website = Environment.GetEnvironmentVariable("LANVATOR_WEBSITE");
            var description = System.IO.File.ReadAllText(Paths.serverInfoFile);
            Environment.SetEnvironmentVariable("LANVATOR_WEBSITE", $"http://127.0.0.1:{httpPort}/");
            try
            {
                using var client = new GameClient();
                var sv = client.manager.svManager;
                client.manager.MasterPort = masterPort;
                sv.settings.serverName = "Listed Server";
                // what StartServer has done by then: the map loaded, the API made
                var scene = MonoBehaviourSingleton<LanvaTor.Managers.SceneManager>.Instance;
                scene.mapData = new byte[] { 1, 2, 3 };
                scene.mapHash = Util.GetChecksum(scene.mapData);
                typeof(SvManager).GetProperty("API", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sv, new API.API(Paths.absolutePluginsPath, sv));
                typeof(SvManager).GetMethod("MasterLoopStarter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sv, null);

                using var http = new HttpClient();
                var list = "";
                Assert.True(client.RunUntil(() => (list = http.GetStringAsync($"http://127.0.0.1:{httpPort}/servers.json").Result).Contains("\"Listed Server\""), 20), list);
                Assert.Contains($"\"Map\":{{\"Name\":\"Default\",\"Hash\":\"{scene.mapHash}\",\"Filesize\":3}}", list);

                System.IO.File.WriteAllText(Paths.serverInfoFile, "A listed server");
                sv.UpdateServerDescription();
                Assert.True(client.RunUntil(() => (list = http.GetStringAsync($"http://127.0.0.1:{httpPort}/servers.json").Result).Contains("\"Description\":\"A listed server\""), 10), list);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LANVATOR_WEBSITE", website);
                System.IO.File.WriteAllText(Paths.serverInfoFile, description);
                services.Kill();
            }
        }
    }
}
