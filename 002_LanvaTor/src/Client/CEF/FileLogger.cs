using System.IO;
using LanvaTor.Utility;
using UnityEngine;

namespace LanvaTor.Client.CEF
{
    /// <summary>
    /// The log files that the CEF server process writes beside itself.
    /// </summary>
    public static class FileLogger
    {
        private const string logPattern = "*.log";

        /// <summary>
        /// Deletes the previous run's logs before a new CEF process starts.
        /// </summary>
        public static void ClearLogs()
        {
            var folder = Path.GetDirectoryName(Paths.absoluteCefServerPath);
            if (!Directory.Exists(folder))
            {
                return;
            }

            foreach (var file in Directory.GetFiles(folder, logPattern))
            {
                try
                {
                    File.Delete(file);
                }
                catch (IOException e)
                {
                    Debug.LogWarning("[CEF] Cannot delete log " + file + ": " + e.Message);
                }
            }
        }
    }
}
