// Stands in for Unity: UnityEngine.Application (paths set by the start program, log events, Quit, OpenURL).
using System;
using System.IO;

namespace UnityEngine
{
    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        static string s_PersistentDataPath;

        // The game's data folder; Paths.AbsolutePath takes the folder above it. The start program sets it.
        public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "LanvaTor_Data").Replace('\\', '/');

        // A folder that persists between runs (~/.local/share/LanvaTor unless the start program sets another).
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    s_PersistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "LanvaTor");
                }
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set { s_PersistentDataPath = value; }
        }

        public static bool isEditor { get { return false; } }

        public static bool isBatchMode { get; } = Array.IndexOf(Environment.GetCommandLineArgs(), "-batchmode") >= 0;

        // Ends Host.Run after the current frame (OnApplicationQuit, then every object is destroyed).
        public static void Quit() { Host.s_QuitRequested = true; }

        public static void OpenURL(string url) { Debug.Log("[APP] OpenURL: " + url); }

        internal static void Raise(string condition, string stackTrace, LogType type, bool mainThread)
        {
            try
            {
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
                if (mainThread) logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Log handler failed: " + e);
            }
        }
    }
}
