using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using LanvaTor.Client.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace LanvaTor.Tests
{
    public class ClientMenuTests
    {
        [Fact]
        public void ClientShowsItsMainMenuWithTheVersionAndNewsOfTheWebService()
        {
            // the web services' stand-in, as the README starts it
            using var services = Process.Start(new ProcessStartInfo("dotnet", "LanvaTor.Services.dll --http-port 8197 --news \"News of the day\"")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
            });
            try
            {
                Environment.SetEnvironmentVariable("LANVATOR_WEBSITE", "http://127.0.0.1:8197/");
                Application.dataPath = Path.Combine(AppContext.BaseDirectory, "LanvaTor_Data");
                Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "lanvator-" + Guid.NewGuid().ToString("N"));
                // the start program's scene 0, in this process: no -batchmode, so the client
                GameObject root = null;
                Host.scenes.Add(() => root = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/Main")));
                UnityEngine.SceneManagement.SceneManager.LoadScene(0);

                MainMenu menu = null;
                Text version = null, news = null;
                for (int i = 0; i < 200 && (version == null || version.text != "1.0" || news.text != "News of the day"); i++)
                {
                    Host.Frame();
                    System.Threading.Thread.Sleep(20);
                    menu = root?.GetComponentInChildren<LanvaTor.Managers.ClManager>().currentMenu as MainMenu;
                    if (menu == null) continue;
                    version = (Text)typeof(MainMenu).GetField("versionText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
                    news = (Text)typeof(MainMenu).GetField("newsText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
                }

                Assert.NotNull(menu);
                Assert.Equal("1.0", version.text);
                Assert.Equal("News of the day", news.text);
            }
            finally
            {
                services.Kill();
            }
        }
    }
}
