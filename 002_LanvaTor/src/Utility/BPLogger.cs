/*
 * Gates Unity console logging behind one static Verbose switch, which is off by default; each
 * LogVerbose method returns at once while it is off, and otherwise sends the message, prefixed by
 * PrependDbg, to the matching Debug channel.
 */
using UnityEngine;

namespace LanvaTor.Utility
{
    public static class BPLogger
    {
        public static bool Verbose { get; set; } = false;

        public static void LogVerbose(string message)
        {
            if (!Verbose)
                return;
            Debug.Log(PrependDbg(message));
        }

        public static void LogErrorVerbose(string message)
        {
            if (!Verbose)
                return;
            Debug.LogError(PrependDbg(message));
        }

        public static void LogWarningVerbose(string message)
        {
            if (!Verbose)
                return;
            Debug.LogWarning(PrependDbg(message));
        }

        public static string PrependDbg(string message)
        {
            // Example: "load" becomes "[DBG] load"; a null message yields "[DBG] " because string
            // concatenation treats null as empty.
            return ("[DBG] " + message);
        }
    }
}
