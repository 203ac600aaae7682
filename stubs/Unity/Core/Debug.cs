// Stands in for Unity: UnityEngine.Debug and LogType. Messages go to the terminal (errors to stderr) and to
// Application.logMessageReceived (loop thread only) and logMessageReceivedThreaded (any thread).
using System;
using System.Threading;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public class Debug
    {
        static readonly object s_Lock = new object();

        /// <summary>
        /// Log and LogWarning hand logMessageReceived an empty stack trace here, while Unity by
        /// default passes the calling script's stack trace for them as well.
        /// </summary>
        public static void Log(object message) { Write(LogType.Log, Text(message), ""); }
        public static void LogWarning(object message) { Write(LogType.Warning, Text(message), ""); }
        public static void LogError(object message) { Write(LogType.Error, Text(message), Environment.StackTrace); }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? "");
        }

        // Nothing is drawn here.
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        static void Write(LogType type, string condition, string stackTrace)
        {
            lock (s_Lock)
            {
                if (type == LogType.Log || type == LogType.Warning)
                {
                    Console.Out.WriteLine(condition);
                }
                else
                {
                    Console.Error.WriteLine(type == LogType.Exception ? condition + Environment.NewLine + stackTrace : condition);
                }
            }
            Application.Raise(condition, stackTrace, type, Host.s_MainThread == null || Host.s_MainThread == Thread.CurrentThread);
        }
    }
}
