using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LanvaTor.Tests
{
    /// <summary>
    /// The built start program run as its users run it, from a game folder of its own (a copy of
    /// the files the build places beside it) with its own persistent folder.
    /// </summary>
    public sealed class GameProcess
    {
        public readonly string folder = Path.Combine(Path.GetTempPath(), "lanvator-" + Guid.NewGuid().ToString("N"));
        public readonly StringBuilder output = new StringBuilder();
        /// <summary>Ports of this copy alone (settings.json, ShManager.offlinePort), so that runs do not collide.</summary>
        public readonly int httpPort = FreePort(), port = FreePort(), offlinePort = FreePort();
        private Process process;

        public GameProcess()
        {
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(folder, Path.GetRelativePath(AppContext.BaseDirectory, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // made by the start program's build
            Directory.CreateDirectory(Path.Combine(folder, "AssetBundles"));
            Directory.CreateDirectory(Path.Combine(folder, "Plugins"));

            var settings = JObject.Parse(File.ReadAllText(Path_("settings.json")));
            settings["port"] = port;
            settings["http"]["port"] = httpPort;
            File.WriteAllText(Path_("settings.json"), settings.ToString());
            var scene = Path_("LanvaTor_Data/Resources/Scenes/Main.json");
            var root = JObject.Parse(File.ReadAllText(scene));
            root["components"][0]["fields"]["offlinePort"] = offlinePort;
            File.WriteAllText(scene, root.ToString());
        }

        /// <summary>This copy's world without NPCs (no pools), so nothing robs or shoots its players.</summary>
        public GameProcess WithoutNpcs()
        {
            var scene = Path_("LanvaTor_Data/Resources/Scenes/Main.json");
            var root = JObject.Parse(File.ReadAllText(scene));
            foreach (var pool in root.SelectTokens("$..randomInfo[*]"))
            {
                pool["poolSize"] = 0;
            }
            File.WriteAllText(scene, root.ToString());
            return this;
        }

        /// <summary>This copy's single-player account (steamID "OFF") in a group with every permission.</summary>
        public GameProcess WithAdmin()
        {
            File.WriteAllText(Path_("groups.json"), "[{\"Name\": \"Admin\", \"Users\": [\"OFF\"], \"Permissions\": [\"*\"]}]");
            return this;
        }

        /// <summary>A plugin built from C# source into this copy's Plugins/, against the game's assemblies.</summary>
        public GameProcess WithPlugin(string name, string source)
        {
            var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
                .Append(typeof(LanvaTor.Entities.ShPlayer).Assembly.Location).Append(typeof(UnityEngine.Vector3).Assembly.Location)
                .GroupBy(Path.GetFileName).Select(x => MetadataReference.CreateFromFile(x.First()));
            var result = CSharpCompilation.Create(name, new[] { CSharpSyntaxTree.ParseText(source) }, references,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary)).Emit(Path_("Plugins/" + name + ".dll"));
            Assert.True(result.Success, string.Join("\n", result.Diagnostics));
            return this;
        }

        private static int nextPort = 20000 + Environment.ProcessId % 1000 * 10;

        /// <summary>A port free for both TCP and UDP, below the ephemeral range that clients' own sockets take.</summary>
        public static int FreePort()
        {
            while (true)
            {
                var port = System.Threading.Interlocked.Increment(ref nextPort);
                try
                {
                    var listener = new TcpListener(IPAddress.Any, port);
                    listener.Start();
                    listener.Stop();
                    new UdpClient(new IPEndPoint(IPAddress.Any, port)).Dispose();
                    return port;
                }
                catch (SocketException) { }
            }
        }

        public string Path_(string relative) => Path.Combine(folder, relative);

        public GameProcess Start(string arguments)
        {
            var info = new ProcessStartInfo("dotnet", "LanvaTor.dll " + arguments)
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
            };
            info.Environment["XDG_DATA_HOME"] = Path.Combine(folder, "persistent");
            process = Process.Start(info);
            process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return this;
        }

        /// <summary>True when the program ended by itself within the time.</summary>
        public bool WaitForExit(int seconds)
        {
            if (process.WaitForExit(seconds * 1000))
            {
                process.WaitForExit();
                return true;
            }
            process.Kill(true);
            return false;
        }

        /// <summary>A line typed on the program's terminal.</summary>
        public void Type(string line) => process.StandardInput.WriteLine(line);

        public string Output { get { lock (output) return output.ToString(); } }
    }
}
