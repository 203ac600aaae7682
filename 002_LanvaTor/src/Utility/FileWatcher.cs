/*
 * Watches one file and passes this watcher to a callback whenever that file changes. The
 * constructor stores the path and callback, then starts watching at once.
 */
using System;
using UnityEngine;

namespace LanvaTor.Utility
{
    public class FileWatcher
    {
        public System.IO.FileSystemWatcher Watcher { get; } = new System.IO.FileSystemWatcher();

        public FileWatcher(string file, Action<FileWatcher> onChange)
        {
            this.File = file;
            this.OnChange = onChange;
            Initialize();
        }

        public string File { get; }

        public Action<FileWatcher> OnChange { get; set; }

        public void Initialize()
        {
            Debug.Log("[FW] Initalizing FileWatcher for file '" + System.IO.Path.GetFileName(File) + "'..");
            // The path is split: its directory is watched and its file name is the filter, so only
            // that file's changes fire.
            Watcher.Path = System.IO.Path.GetDirectoryName(File);
            Watcher.Filter = System.IO.Path.GetFileName(File);
            Watcher.EnableRaisingEvents = true;
            Watcher.Changed += OnEventChange;
        }

        private void OnEventChange(System.Object sender, System.IO.FileSystemEventArgs e)
        {
            Debug.Log("[FW] File '" + System.IO.Path.GetFileName(File) + "' changed.. executing action..");
            // OnChange is settable, so a null callback is skipped.
            OnChange?.Invoke(this);
        }
    }
}
