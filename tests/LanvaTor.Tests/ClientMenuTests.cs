/*
 * Menu-level tests of the client, together with ClientDriver and StartupHook, which drive a
 * separately started game program. In-process tests click buttons on a GameClient through
 * ClientDriver.Click and read private fields with Field. Process tests call StartClient, which
 * sets DOTNET_STARTUP_HOOKS and LANVATOR_TEST_DRIVER so that StartupHook.Initialize in the child
 * program runs the named ClientDriver method on a background thread. That thread waits for the
 * main-menu log line and runs every Unity access on the frame loop through OnLoop. It polls with
 * Wait and prints "[DRIVER]" lines, which the tests then look for in GameProcess.Output. Some
 * tests also start LanvaTor.Services.dll as a child process to serve the web and master endpoints.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LanvaTor.Client.Buttons;
using LanvaTor.Client.Builder;
using LanvaTor.Client.UI;
using LanvaTor.Managers;
using LanvaTor.Required;
using LanvaTor.Utility;
using Newtonsoft.Json.Linq;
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
            // The finally block kills the services process even when an assertion fails, so no
            // listener outlives the test.
            try
            {
                // "[WEB] Listening ...": the menu's requests come before it otherwise
                services.StandardOutput.ReadLine();
                // The menu fetches its version and news from this address, the port the services
                // process was told to use.
                Environment.SetEnvironmentVariable("LANVATOR_WEBSITE", "http://127.0.0.1:8197/");
                // A fresh temporary persistentDataPath, named with a GUID, keeps saved data from
                // earlier runs out of the test.
                Application.dataPath = Path.Combine(AppContext.BaseDirectory, "LanvaTor_Data");
                Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "lanvator-" + Guid.NewGuid().ToString("N"));
                // the start program's scene 0, in this process: no -batchmode, so the client
                GameObject root = null;
                // Clearing the list drops scene registrations left by other tests before scene 0
                // is registered.
                Host.scenes.Clear();
                // The lambda captures root, so the loop can find the ClManager once the scene has
                // been instantiated.
                Host.scenes.Add(() => root = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/Main")));
                UnityEngine.SceneManagement.SceneManager.LoadScene(0);

                MainMenu menu = null;
                Text version = null, news = null;
                // The loop polls up to 200 frames with 20 ms sleeps, about 4 seconds, and stops
                // early once both texts match.
                for (int i = 0; i < 200 && (version == null || version.text != "1.0" || news.text != "News of the day"); i++)
                {
                    Host.Frame();
                    System.Threading.Thread.Sleep(20);
                    // Until the scene exists, root is null and the null-conditional yields no
                    // menu, so the loop keeps going.
                    menu = root?.GetComponentInChildren<LanvaTor.Managers.ClManager>().currentMenu as MainMenu;
                    if (menu == null) continue;
                    // The text fields are private and are read again on every pass, because the
                    // current menu may be replaced between frames.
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

        [Fact]
        public void MainMenuButtonsOpenTheirMenusQuitEndsAndBuilderLoadsScene1()
        {
            using (var client = new GameClient())
            {
                // Each pair is a button name and the exact menu type it must open; Credits opens a
                // plain Menu, and IsType rejects subclasses.
                foreach (var (button, menu) in new[] { ("Online", typeof(ServersMenu)), ("Offline", typeof(OfflineMenu)), ("Controls", typeof(ControlsMenu)), ("Workshop", typeof(WorkshopMenu)), ("Upload", typeof(UploadMenu)), ("Settings", typeof(SettingsMenu)), ("Credits", typeof(Menu)) })
                {
                    ClientDriver.Click(client.Cl.currentMenu, button);
                    Assert.IsType(menu, client.Cl.currentMenu);
                    // Going Back each time makes the next button click start from the MainMenu
                    // again.
                    ClientDriver.Click(client.Cl.currentMenu, "Back");
                    Assert.IsType<MainMenu>(client.Cl.currentMenu);
                }

                ClientDriver.Click(client.Cl.currentMenu, "Quit");
                Host.Frame();
                // Unity's bool conversion of a destroyed object is false, so this checks that Quit
                // destroyed the manager within one frame.
                Assert.False(client.manager);
            }
            using (var client = new GameClient())
            {
                // The Builder scene must be registered before the click, because the click loads
                // it.
                Host.scenes.Add(() => UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/Builder")));
                ClientDriver.Click(client.Cl.currentMenu, "Builder");
                for (int i = 0; i < 10; i++) Host.Frame();
                Assert.False(client.manager);
                // After ten frames the game manager is gone and the builder's pb_EditorManager
                // singleton is alive.
                Assert.True(MonoBehaviourSingleton<pb_EditorManager>.Instance);
            }
        }

        [Fact]
        public void WorkshopUploadsAMapFolderListsItAndSubscribingInstallsItsMap()
        {
            using var client = new GameClient();
            // a map folder in the Workshop folder beside the game: info.json and the map
            var folder = Path.Combine(Paths.absoluteWorkshopPath, "TestMap");
            // Removing any folder left by an earlier failed run keeps the upload list from holding
            // a stale TestMap.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            // The title and description written here reappear below in the upload log line and in
            // the item's labels.
            File.WriteAllText(Path.Combine(folder, Paths.workshopInfo), "{\"title\": \"Test Map\", \"description\": \"A map\"}");
            File.Copy(Path.Combine(Paths.absoluteMapsPath, "Default.bpm"), Path.Combine(folder, "TestMap.bpm"));

            ClientDriver.Click(client.Cl.currentMenu, "Upload");
            var upload = client.Cl.currentMenu;
            var folders = ClientDriver.Field<Dropdown>(upload, "folderDropdown");
            // The folder is selected by its option text; FindIndex returns -1 if TestMap is
            // missing.
            folders.value = folders.options.FindIndex(o => o.text == "TestMap");
            ClientDriver.Click(upload, "Upload");
            Assert.True(client.RunUntil(() => client.Log.Contains("[CLT] Uploaded Test Map")), client.Log);
            ClientDriver.Click(upload, "Back");

            ClientDriver.Click(client.Cl.currentMenu, "Workshop");
            var workshop = client.Cl.currentMenu;
            WorkshopItemNode node = null;
            // The local function reads whichever node the variable holds at call time, because
            // node is captured by reference.
            string Label(string name) => ClientDriver.Field<Text>(node, name).text;
            // Each poll assigns node, and the check relies on Unity's bool conversion being true
            // once a node exists.
            Assert.True(client.RunUntil(() => node = workshop.GetComponentInChildren<WorkshopItemNode>()), client.Log);
            // A freshly uploaded item shows zero up-votes, favourites and subscriptions.
            Assert.Equal(("Test Map", "A map", "0", "0", "0"), (Label("textName"), Label("textDescription"), Label("textVotesUp"), Label("textFavorites"), Label("textSubscriptions")));

            // subscribed: installed, its map among the subscribed items' files the game loads
            ClientDriver.Click(node, "btnSubscriptions");
            Assert.Equal("1", Label("textSubscriptions"));
            // SteamFileArray must now list the subscribed item's map file by its file name.
            Assert.Contains(MonoBehaviourSingleton<LanvaTor.Steam.SteamMain>.Instance.SteamFileArray(), f => Path.GetFileName(f) == "TestMap.bpm");

            ClientDriver.Click(node, "btnVotesUp");
            ClientDriver.Click(node, "btnFavorites");
            // the favourites list, as the workshop now counts them
            var listed = node;
            ClientDriver.Click(workshop, "Favorite");
            // The Favorite tab rebuilds the list, so the wait is for a live node that differs from
            // the one clicked before.
            Assert.True(client.RunUntil(() => (node = workshop.GetComponentInChildren<WorkshopItemNode>()) != listed && node), client.Log);
            // Each of the three clicks above raised its own count to 1.
            Assert.Equal(("Test Map", "1", "1", "1"), (Label("textName"), Label("textVotesUp"), Label("textFavorites"), Label("textSubscriptions")));
            // Cleanup happens only when every assertion passed; otherwise the next run's delete at
            // the start removes the folder.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ServerBrowserListsTheMastersServersWithAPingAndJoins()
        {
            // Free ports for both endpoints keep this test apart from the fixed port used by the
            // main-menu test.
            int http = GameProcess.FreePort(), masterPort = GameProcess.FreePort();
            using var services = Process.Start(new ProcessStartInfo("dotnet", $"LanvaTor.Services.dll --http-port {http} --master-port {masterPort}")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
            });
            // "[WEB] Listening ..." then "[MASTER] Listening ..."
            services.StandardOutput.ReadLine();
            // The second line means the master endpoint is listening too, so connecting to it
            // below cannot come too early.
            services.StandardOutput.ReadLine();
            // The variable is cleared again in the finally block, so later tests do not use this
            // address.
            Environment.SetEnvironmentVariable("LANVATOR_WEBSITE", $"http://127.0.0.1:{http}/");
            try
            {
                var server = new GameProcess().Start("-batchmode -singleplayer");
                // the list as the stand-in gives it: one server registered with its master (opcode 0, its data),
                // here at the single-player server's address
                ENet.Library.Initialize();
                using var lister = new ENet.Host();
                // The lister is an ENet host with room for a single peer, the master.
                lister.Create(null, 1);
                var address = new ENet.Address { Port = (ushort)masterPort };
                address.SetHost("127.0.0.1");
                var master = lister.Connect(address);
                var stream = new MemoryStream();
                using (var writer = new BinaryWriter(stream))
                {
                    // The payload is the Info opcode followed by the ServerData JSON, which
                    // BinaryWriter writes as a length-prefixed string.
                    writer.Write(LanvaTor.Utility.Networking.MasterPacket.Info);
                    writer.Write(Newtonsoft.Json.JsonConvert.SerializeObject(new LanvaTor.Utility.Networking.ServerData
                    {
                        Name = "Listed Server", Port = (ushort)server.offlinePort, Map = new LanvaTor.Utility.Networking.FileDetails("Default", "", 0),
                    }));
                }
                var listing = stream.ToArray();
                var sent = false;
                // Service drains pending ENet events without blocking, because of the timeout of
                // 0. On the first Connect it sends the listing once, reliably, on channel 0, and
                // it returns whether the listing has been sent.
                bool Service()
                {
                    while (lister.Service(0, out var e) > 0)
                    {
                        if (e.Type == ENet.EventType.Connect && !sent)
                        {
                            var packet = default(ENet.Packet);
                            packet.Create(listing, listing.Length, ENet.PacketFlags.Reliable);
                            master.Send(0, ref packet);
                            sent = true;
                        }
                    }
                    return sent;
                }

                using var client = new GameClient();
                Assert.True(client.WaitReady(server), server.Output);
                ClientDriver.Click(client.Cl.currentMenu, "Online");
                var menu = (ServersMenu)client.Cl.currentMenu;
                Component button = null;
                // Up to 15 rounds: each services ENet, then looks for a server button, and presses
                // Refresh if none has appeared yet.
                for (int i = 0; i < 15 && !button; i++)
                {
                    // The predicate is always false, so RunUntil runs its full limit of 2 while
                    // calling Service on every frame.
                    client.RunUntil(() => !Service() && false, 2);
                    button = ClientDriver.Field<RectTransform>(menu, "contentPanel").GetComponentInChildren<LanvaTor.Client.Buttons.ClServerButton>();
                    if (!button) ClientDriver.Click(menu, "Refresh");
                }
                Assert.True(button, server.Output);
                Assert.Equal("Listed Server", ClientDriver.Field<Text>(button, "serverNameLabel").text);
                // The ping label must hold a number, which shows a ping to the listed address
                // completed.
                Assert.True(int.TryParse(ClientDriver.Field<Text>(button, "pingLabel").text, out _));

                // its action menu: Join, Server Info
                ClientDriver.Click(button, "ServerButton(Clone)");
                // Clicking the server button opens the action menu, where entry 1 is Server Info
                // and entry 0 is Join.
                ClientDriver.Field<ActionMenu>(client.Cl, "actionMenu").GetComponentsInChildren<Button>()[1].onClick.Invoke();
                var info = menu.GetComponentInChildren<ServerInfoPanel>();
                Assert.Contains("Map: Default", ClientDriver.Field<Text>(info, "detailsText").text);
                ClientDriver.Click(info, "Close");

                ClientDriver.Click(button, "ServerButton(Clone)");
                ClientDriver.Field<ActionMenu>(client.Cl, "actionMenu").GetComponentsInChildren<Button>()[0].onClick.Invoke();
                // Joining through the list leads to the RegisterMenu, just like an offline join.
                Assert.True(client.RunUntil(() => client.Cl.currentMenu is RegisterMenu), client.Log + server.Output);
                server.WaitForExit(0);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LANVATOR_WEBSITE", null);
                services.Kill();
            }
        }

        [Fact]
        public void DirectConnectRefusesAPortThatIsNotAUshort()
        {
            using var client = new GameClient();
            ClientDriver.Click(client.Cl.currentMenu, "Online");
            ClientDriver.Click(client.Cl.currentMenu, "DirectConnect");
            var menu = (DirectConnectMenu)client.Cl.currentMenu;
            ClientDriver.Field<InputField>(menu, "hostInput").text = "127.0.0.1";
            // 65536 is one more than the largest ushort, so Connect must keep the menu open and
            // start no connection.
            ClientDriver.Field<InputField>(menu, "portInput").text = "65536";
            ClientDriver.Click(menu, "Connect");
            // One run of the loop gives any connection attempt the chance to log before the
            // checks.
            client.Run(1);
            Assert.Same(menu, client.Cl.currentMenu);
            Assert.DoesNotContain("[CLT] Connecting", client.Log);
        }

        [Fact]
        public void PauseMenuRefusesSuicideWhileDeadAndDisconnectReloadsTheGame()
        {
            var server = new GameProcess().Start("-batchmode -singleplayer");
            using var client = new GameClient();
            var player = client.Join(server, "Pauser");

            client.Cl.ShowPauseMenu();
            ClientDriver.Click(client.Cl.currentMenu, "Suicide");
            // The first Suicide kills the player, and the second one, made while dead, must only
            // log "Already dead".
            Assert.True(client.RunUntil(() => player.IsDead()), client.Log);
            ClientDriver.Click(client.Cl.currentMenu, "Suicide");
            Assert.Contains("[CLT] Already dead", client.Log);

            ClientDriver.Click(client.Cl.currentMenu, "Disconnect");
            // Disconnect reloads the game, which ends at the feedback prompt.
            Assert.True(client.RunUntil(() => client.Cl.currentMenu is FeedbackMenu));
            // the feedback prompt: not asked again once answered
            ClientDriver.Click(client.Cl.currentMenu, "Yes");
            ClientDriver.Click(client.Cl.currentMenu, "DontAsk");
            Assert.IsType<MainMenu>(client.Cl.currentMenu);
            // declining opens no store page
            Assert.DoesNotContain("[APP] OpenURL", client.Log);
            // The dontAskKey preference is stored as 1, which keeps the prompt from being shown
            // again.
            Assert.Equal(1, PlayerPrefs.GetInt(PrefsKey.dontAskKey));
            server.WaitForExit(0);
        }

        [Fact]
        public void EquipablePoserListsTheGripsAndSwitchesToTheChosenOne()
        {
            // The poser is assembled by hand, and its private dropdown and animator fields are set
            // by reflection.
            var go = new GameObject("Poser");
            var dropdown = go.AddComponent<Dropdown>();
            var animator = go.AddComponent<Animator>();
            var poser = go.AddComponent<EquipablePoser>();
            typeof(EquipablePoser).GetField("gripDropdown", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(poser, dropdown);
            typeof(EquipablePoser).GetField("poserAnimator", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(poser, animator);
            // the dropdown's editor wiring
            dropdown.onValueChanged.AddListener(_ => poser.UpdateGripAnimation());
            // One frame runs before the options are read, and the assertion expects them to be
            // filled with the Grip names by then.
            Host.Frame();

            Assert.Equal(Enum.GetNames(typeof(Grip)), dropdown.options.Select(o => o.text));
            // Setting the value fires onValueChanged, which calls UpdateGripAnimation; that sets
            // the grip integer and the startSwitch flag.
            dropdown.value = (int)Grip.Rifle;
            Assert.Equal((int)Grip.Rifle, animator.GetInteger("grip"));
            Assert.True(animator.GetBool("startSwitch"));
            UnityEngine.Object.DestroyImmediate(go);
        }

        /// <summary>The built start program as a client, clicked through by a driver of ClientDriver (StartupHook).</summary>
        internal static GameProcess StartClient(GameProcess game, string driver)
        {
            // The child program inherits these variables when it starts, so they are set just
            // around Start and cleared in finally, keeping later processes free of the hook.
            Environment.SetEnvironmentVariable("DOTNET_STARTUP_HOOKS", game.Path_("LanvaTor.Tests.dll"));
            Environment.SetEnvironmentVariable("LANVATOR_TEST_DRIVER", driver);
            try
            {
                return game.Start("");
            }
            finally
            {
                Environment.SetEnvironmentVariable("DOTNET_STARTUP_HOOKS", null);
                Environment.SetEnvironmentVariable("LANVATOR_TEST_DRIVER", null);
            }
        }

        [Fact]
        public void OfflinePlayStartsTheSinglePlayerServerAndJoinsIt()
        {
            // The loop polls every 250 ms, up to 360 times (about 90 seconds), for the driver's
            // success or failure line.
            var game = StartClient(new GameProcess(), nameof(ClientDriver.Offline));
            for (int i = 0; i < 360 && !game.Output.Contains("[DRIVER] In game") && !game.Output.Contains("[DRIVER] Failed"); i++) Thread.Sleep(250);
            // ends the client and the server it started
            game.WaitForExit(0);
            // This is the driver's listing of the offline map dropdown.
            Assert.Contains("[DRIVER] Maps: Default", game.Output);
            Assert.Contains("[CLT] Starting offline server: Default", game.Output);
            Assert.Contains("[DRIVER] In game", game.Output);
        }

        [Fact]
        public void SettingsAndKeysAreReadBackAtTheNextStartAndSetDefaultRestoresAKey()
        {
            // SaveSettings ends by clicking Quit, so the program's exit marks the end of the save
            // run.
            var game = StartClient(new GameProcess(), nameof(ClientDriver.SaveSettings));
            // Quit ends the program
            Assert.True(game.WaitForExit(60), game.Output);
            // The same GameProcess runs again, so this run reads what the first one saved, and its
            // output is checked through game.Output.
            StartClient(game, nameof(ClientDriver.ReadSettings)).WaitForExit(60);
            // The expected values are the sensitivity, volume and console toggle typed by
            // SaveSettings, followed by the K key it set.
            Assert.Contains("[DRIVER] Read: 2.5 0.25 True K", game.Output);
            // Set Default gave the crouch key LeftControl; the "saved" value printed with it is
            // not checked.
            Assert.Contains("[DRIVER] Default: LeftControl", game.Output);
        }
    }

    /// <summary>
    /// A user at a client process's window, run by StartupHook: waits for what a user waits to see and clicks it
    /// on the frame loop, writing what it sees to the output.
    /// </summary>
    internal static class ClientDriver
    {
        /// <summary>A user's click on the view's button of that name (its onClick, as wired in the view).</summary>
        internal static void Click(Component view, string name) =>
            view.GetComponentsInChildren<Button>(true).First(b => b.name == name).onClick.Invoke();

        /// <summary>
        /// Field walks up through the base types because reflection does not return private fields
        /// declared in a base class. A name found nowhere throws MissingFieldException, and a wrong
        /// T fails the cast.
        /// </summary>
        internal static T Field<T>(object o, string name)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (f != null) return (T)f.GetValue(o);
            }
            throw new MissingFieldException(name);
        }

        /// <summary>
        /// OnLoop queues f on the frame loop and blocks the calling thread on the task's Result
        /// until a frame has run it. An exception thrown by f is stored in the task, so Result
        /// rethrows it inside an AggregateException.
        /// </summary>
        private static T OnLoop<T>(Func<T> f)
        {
            var done = new TaskCompletionSource<T>();
            Host.Enqueue(() =>
            {
                try { done.SetResult(f()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.Result;
        }

        /// <summary>
        /// The action is wrapped as a function returning 0, so it can reuse the blocking path.
        /// </summary>
        private static void OnLoop(System.Action a) => OnLoop(() => { a(); return 0; });

        /// <summary>The value once it is there (a live object), within a minute.</summary>
        private static T Wait<T>(Func<T> f) where T : class
        {
            // Wait probes every 100 ms for up to 60 seconds, and each probe runs on the frame
            // loop.
            for (var end = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < end; Thread.Sleep(100))
            {
                var v = OnLoop(f);
                // Unity objects are tested with Unity's bool conversion, so a destroyed object
                // counts as absent; other values only need to be non-null.
                if (v is UnityEngine.Object o ? o : v != null) return v;
            }
            throw new TimeoutException(typeof(T).Name);
        }

        /// <summary>
        /// The event is shared between Listen's log handler and Client: the handler sets it once,
        /// and Client waits on it.
        /// </summary>
        private static readonly ManualResetEventSlim mainMenu = new ManualResetEventSlim();

        /// <summary>Before the start: the main menu's log line tells that scene 0 is up.</summary>
        internal static void Listen() => Application.logMessageReceivedThreaded += (line, _, _) =>
        {
            // The handler is registered for threaded logging, so it may run on any thread; only
            // the exact main-menu line sets the event.
            if (line == "[CLT] Main menu") mainMenu.Set();
        };

        /// <summary>Once the menu T shows, a click on its button.</summary>
        private static void Click<T>(ClManager cl, string name) where T : Menu
        {
            // Wait returns only once the current menu is a T, so the click never lands on the menu
            // that came before.
            var menu = Wait(() => cl.currentMenu as T);
            OnLoop(() => Click(menu, name));
        }

        private static ClManager Client()
        {
            // Client gives the main menu 60 seconds to appear, then finds the ClManager above the
            // main camera on the frame loop.
            if (!mainMenu.Wait(60000)) throw new TimeoutException("No main menu");
            return OnLoop(() => MainCamera.Instance.GetComponentInParent<ClManager>());
        }

        internal static void Offline()
        {
            var cl = Client();
            Click<MainMenu>(cl, "Offline");
            var offline = Wait(() => cl.currentMenu as OfflineMenu);
            // The map names are read on the loop and joined with commas, giving the "Maps:" line.
            Console.WriteLine("[DRIVER] Maps: " + OnLoop(() => string.Join(",", Field<Dropdown>(offline, "mapsDropdown").options.Select(o => o.text))));
            OnLoop(() => Click(offline, "Go"));
            var register = Wait(() => cl.currentMenu as RegisterMenu);
            OnLoop(() =>
            {
                Field<InputField>(register, "usernameInput").text = "Offline";
                Click(register, "Register");
            });
            // The probe returns myPlayer only when the game has started and the player is live,
            // and null otherwise, so Wait keeps polling.
            Wait(() => ShManager.gameStarted && cl.myPlayer ? cl.myPlayer : null);
            Console.WriteLine("[DRIVER] In game");
            // Application.Quit is passed as a method group and runs on the loop.
            OnLoop(Application.Quit);
        }

        private static ClControlButton ControlButton(ClManager cl, InputButton input)
        {
            Click<MainMenu>(cl, "Controls");
            var controls = Wait(() => cl.currentMenu as ControlsMenu);
            // The button is matched by its function label against the input's functionName; First
            // throws if no button matches.
            return OnLoop(() => controls.GetComponentsInChildren<ClControlButton>().First(b => Field<Text>(b, "functionLabel").text == input.functionName));
        }

        internal static void SaveSettings()
        {
            var cl = Client();
            Click<MainMenu>(cl, "Settings");
            var settings = Wait(() => cl.currentMenu as SettingsMenu);
            OnLoop(() =>
            {
                // The values go in as text, as a user would type them, and Confirm applies them.
                Field<InputField>(settings, "xSensitivityField").text = "2.5";
                Field<InputField>(settings, "masterVolumeField").text = "0.25";
                Field<Toggle>(settings, "consoleToggle").isOn = true;
                Click(settings, "Confirm");
            });
            // Remap: the remap panel takes the next key pressed, K here
            var crouch = cl.inputButtons[(int)InputType.Crouch];
            // ControlButton opens the Controls menu from the main menu, so the settings menu must
            // already be closed by this point.
            var button = ControlButton(cl, crouch);
            OnLoop(() =>
            {
                // Entry 0 of the button's action menu opens the remap panel. The key is then set
                // directly with SetKey, in place of a key press, before the panel is cancelled.
                Click(button, "ControlButton(Clone)");
                Field<ActionMenu>(cl, "actionMenu").GetComponentsInChildren<Button>()[0].onClick.Invoke();
                var panel = Field<RemapPanel>(cl.currentMenu, "currentRemapPanel");
                crouch.SetKey(KeyCode.K);
                Click(panel, "Cancel");
                Click(cl.currentMenu, "Back");
            });
            // Clicking Quit on the main menu ends the program, which the test waits for.
            Click<MainMenu>(cl, "Quit");
        }

        internal static void ReadSettings()
        {
            var cl = Client();
            Click<MainMenu>(cl, "Settings");
            var settings = Wait(() => cl.currentMenu as SettingsMenu);
            var crouch = cl.inputButtons[(int)InputType.Crouch];
            // The fields are printed in the order the test's "Read:" assertion expects, ending
            // with the crouch key.
            Console.WriteLine("[DRIVER] Read: " + OnLoop(() => Field<InputField>(settings, "xSensitivityField").text + " " + Field<InputField>(settings, "masterVolumeField").text
                + " " + Field<Toggle>(settings, "consoleToggle").isOn + " " + crouch.key));
            // Back returns to the main menu, because ControlButton starts by clicking Controls
            // there.
            OnLoop(() => Click(settings, "Back"));
            var button = ControlButton(cl, crouch);
            OnLoop(() =>
            {
                Click(button, "ControlButton(Clone)");
                // Entry 1 of the action menu is Set Default, which restores the crouch key checked
                // in the "Default:" line.
                Field<ActionMenu>(cl, "actionMenu").GetComponentsInChildren<Button>()[1].onClick.Invoke();
            });
            Console.WriteLine("[DRIVER] Default: " + crouch.key + " saved " + OnLoop(() => PlayerPrefs.GetInt(crouch.functionName)));
            Click<ControlsMenu>(cl, "Back");
            Click<MainMenu>(cl, "Quit");
        }
    }
}

/// <summary>
/// Run by .NET before the start program's Main when DOTNET_STARTUP_HOOKS names this assembly: the client (not a
/// server it starts) gets the ClientDriver method that LANVATOR_TEST_DRIVER names, on a thread of its own.
/// </summary>
internal class StartupHook
{
    /// <summary>
    /// Initialize returns without doing anything when no driver is named or when the program runs
    /// with -batchmode, as a server started by the client does.
    /// </summary>
    public static void Initialize()
    {
        var driver = Environment.GetEnvironmentVariable("LANVATOR_TEST_DRIVER");
        if (driver == null || Environment.GetCommandLineArgs().Contains("-batchmode")) return;
        // Listen is registered before the driver thread starts, so the main-menu log line cannot
        // be missed.
        LanvaTor.Tests.ClientDriver.Listen();
        new Thread(() =>
        {
            // The driver method is found by name among the private and internal static methods.
            // Any failure, including a name that matches no method, ends in the "[DRIVER] Failed"
            // line. The thread is a background thread, so it never keeps the program alive.
            try { typeof(LanvaTor.Tests.ClientDriver).GetMethod(driver, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null); }
            catch (Exception e) { Console.WriteLine("[DRIVER] Failed: " + e); }
        }) { IsBackground = true }.Start();
    }
}
