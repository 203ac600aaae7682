/*
 * Builds a button for one directory. It labels the button with the last segment of the path,
 * parents it under the given transform, and on click passes the full path to the callback.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using LanvaTor.Utility;
using LanvaTor.Utility.Callbacks;

namespace LanvaTor.Client.Builder
{
    public class pb_SaveDialogButton : Button
    {
        public void Initialize(MyCallback<string> del, string path, Transform parent)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(path);

            if (dirInfo == null)
                return;

            // The lambda captures the full path, not the short name shown on the label.
            onClick.AddListener(() =>
            {
                del(path);
            });

            GetComponentInChildren<Text>().text = dirInfo.Name;
            transform.SetParent(parent);
        }
    }
}
