// Stands in for Swan.Lite's logger registry (Swan.Logging.Logger, ConsoleLogger), through which EmbedIO logs:
// the console logger is registered at start, and UnregisterLogger<ConsoleLogger>() silences the web server.
using System;
using System.Collections.Generic;

namespace Swan.Logging
{
    public static class Logger
    {
        static readonly List<ConsoleLogger> loggers = new List<ConsoleLogger> { new ConsoleLogger() };

        public static void UnregisterLogger<T>()
        {
            lock (loggers)
            {
                loggers.RemoveAll(x => x is T);
            }
        }

        internal static void Info(string message, string source)
        {
            lock (loggers)
            {
                foreach (var logger in loggers)
                {
                    logger.Log(message, source);
                }
            }
        }
    }

    public class ConsoleLogger
    {
        internal void Log(string message, string source)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} INF >> [{source}] {message}");
        }
    }
}
