using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using LanvaTor.Client.UI;
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace LanvaTor.Tests
{
    /// <summary>
    /// The game's client in this process, started as the start program starts it (scene 0 with
    /// the data folder beside the tests), driven frame by frame, joining through its own menus.
    /// One at a time: Dispose leaves the server and the next client loads scene 0 afresh.
    /// </summary>
    public sealed class GameClient : IDisposable
    {
        public ShManager manager;
        private readonly StringBuilder log = new StringBuilder();

        public ClManager Cl => manager.clManager;
        public ShPlayer Player => Cl.myPlayer;
        public string Log { get { lock (log) return log.ToString(); } }

        public GameClient()
        {
            Application.dataPath = Path.Combine(AppContext.BaseDirectory, "LanvaTor_Data");
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "lanvator-client-" + Guid.NewGuid().ToString("N"));
            Application.logMessageReceivedThreaded += OnLog;
            Host.scenes.Clear();
            Host.scenes.Add(() => manager = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/Main")).GetComponent<ShManager>());
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            ToMainMenu();
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            lock (log) log.AppendLine(type == LogType.Exception ? condition + "\n" + stackTrace : condition);
        }

        /// <summary>Runs frames until the condition holds; false after the timeout.</summary>
        public bool RunUntil(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                Host.Frame();
                if (manager && condition())
                {
                    return true;
                }
                Thread.Sleep(5);
            }
            return false;
        }

        /// <summary>
        /// Done again, as a player would, until it holds: the server ignores a shot or a switch while its own
        /// copy still switches, and on a busy machine that can end after the client's (each game clock lags on its own).
        /// </summary>
        public bool Again(Action act, Func<bool> done)
        {
            for (int i = 0; i < 10; i++)
            {
                act();
                if (RunUntil(done, 2)) return true;
            }
            return false;
        }

        public void Run(float seconds) => RunUntil(() => false, (int)Math.Ceiling(seconds));

        /// <summary>The first live entity of that kind (that matches) once this client has it.</summary>
        public T Entity<T>(Func<T, bool> which = null, int seconds = 30) where T : ShEntity
        {
            T found = null;
            Assert.True(RunUntil(() => (found = EntityCollections.Entities.OfType<T>().FirstOrDefault(x => x && (which == null || which(x)))) != null, seconds), Log);
            return found;
        }

        /// <summary>The key bound to that input pressed or released, as a user does.</summary>
        public void Key(LanvaTor.Utility.InputType type, bool pressed) => Input.SetKey(Cl.inputButtons[(int)type].key, pressed);

        /// <summary>The key bound to that input pressed for one frame.</summary>
        public void Press(LanvaTor.Utility.InputType type)
        {
            Key(type, true);
            Host.Frame();
            Key(type, false);
            Host.Frame();
        }

        /// <summary>The main menu; the feedback prompt after a game is left by its way back.</summary>
        private void ToMainMenu()
        {
            if (!RunUntil(() => Cl.currentMenu is MainMenu || Cl.currentMenu is FeedbackMenu))
            {
                throw new TimeoutException("No main menu\n" + Log);
            }
            (Cl.currentMenu as FeedbackMenu)?.ShowMainMenu();
        }

        /// <summary>
        /// Main menu → Online → Direct Connect → host and port → Connect, then frames until the
        /// register menu shows (true) or the connection is refused or lost (false).
        /// </summary>
        public bool Connect(int port, string host = "127.0.0.1")
        {
            ((MainMenu)Cl.currentMenu).Online();
            ((ServersMenu)Cl.currentMenu).DirectConnectMenu();
            var menu = (DirectConnectMenu)Cl.currentMenu;
            ClientDriver.Field<InputField>(menu, "hostInput").text = host;
            ClientDriver.Field<InputField>(menu, "portInput").text = port.ToString();
            menu.Connect();
            return RunUntil(() => Cl.currentMenu is RegisterMenu || Cl.currentMenu is MainMenu || Cl.currentMenu is FeedbackMenu)
                && Cl.currentMenu is RegisterMenu;
        }

        /// <summary>Registers a new character from the register menu; true once in game.</summary>
        public bool Register(string username, int seconds = 30)
        {
            var menu = (RegisterMenu)Cl.currentMenu;
            ClientDriver.Field<InputField>(menu, "usernameInput").text = username;
            menu.Register();
            return WaitInGame(seconds);
        }

        /// <summary>Logs in to the saved character from the register menu; true once in game.</summary>
        public bool Login(int seconds = 30)
        {
            ((RegisterMenu)Cl.currentMenu).Login();
            return WaitInGame(seconds);
        }

        /// <summary>In game: the own player, its HUD, the game started; false if sent back to a menu.</summary>
        private bool WaitInGame(int seconds) =>
            RunUntil(() => Player && Cl.HUD && ShManager.gameStarted || Cl.currentMenu is RegisterMenu || Cl.currentMenu is MainMenu, seconds)
            && Player && ShManager.gameStarted;

        /// <summary>Waits for the server to serve, as a user would before connecting.</summary>
        public bool WaitReady(GameProcess server) => RunUntil(() => server.Output.Contains("[SRV] Ready to serve clients"), 60);

        /// <summary>Connects to the server's single-player port once it serves and registers; throws when not in game.</summary>
        public ShPlayer Join(GameProcess server, string username)
        {
            if (!WaitReady(server) || !Connect(server.offlinePort) || !Register(username))
            {
                throw new InvalidOperationException("Not in game\n" + Log + "\nSERVER:\n" + server.Output);
            }
            return Player;
        }

        /// <summary>Leaves the server as the pause menu does and runs until the main menu is back.</summary>
        public void Leave()
        {
            Cl.ReloadGame();
            ToMainMenu();
        }

        public void Dispose()
        {
            if (manager)
            {
                Leave();
            }
            Application.logMessageReceivedThreaded -= OnLog;
        }
    }
}
