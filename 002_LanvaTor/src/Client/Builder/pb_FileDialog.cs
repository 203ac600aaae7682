using System.IO;
using System.Linq;
using LanvaTor.Utility;
using LanvaTor.Utility.Callbacks;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.Builder
{
    /// <summary>
    /// Shown in the modal window: lists the subfolders of a folder and its files that match the
    /// filter, one pb_SaveDialogButton each. A folder opens, a file puts its name in the file field,
    /// and confirming hands the folder joined with that field (a name may also be typed, e.g. to
    /// save a new file) to the callback and closes the window.
    /// </summary>
    public class pb_FileDialog : MonoBehaviour
    {
        /// <summary>
        /// The folder listed, kept for the next dialog. The first lists the game's folder.
        /// </summary>
        private static string directory = Paths.AbsolutePath("");

        [SerializeField]
        pb_SaveDialogButton rowButtonPrefab = null;

        [SerializeField]
        Transform scrollContent = null;

        [SerializeField]
        InputField fileInput = null;

        [SerializeField]
        Button upButton = null, confirmButton = null;

        private MyCallback<string> callback;
        private string filter;

        /// <summary>
        /// confirmText labels the confirm button; filter is a file pattern such as "*.png".
        /// </summary>
        public void Initialize(MyCallback<string> callback, string confirmText, string filter)
        {
            this.callback = callback;
            this.filter = filter;

            confirmButton.GetComponentInChildren<Text>().text = confirmText;
            confirmButton.onClick.AddListener(Confirm);
            upButton.onClick.AddListener(OpenParentDirectory);

            // A remembered folder that is gone falls back to the game's folder.
            if (!Directory.Exists(directory))
            {
                directory = Paths.AbsolutePath("");
            }
            FillDialog();
        }

        private void FillDialog()
        {
            // Destroy is deferred, so the old rows are detached at once.
            foreach (Transform child in scrollContent)
            {
                child.SetParent(null);
                Destroy(child.gameObject);
            }

            var folders = Directory.GetDirectories(directory).OrderBy(x => x, System.StringComparer.Ordinal);
            var files = Directory.GetFiles(directory, filter).OrderBy(x => x, System.StringComparer.Ordinal);
            foreach (string path in folders.Concat(files))
            {
                Instantiate(rowButtonPrefab).Initialize(OnRowClick, path, scrollContent);
            }
        }

        private void OnRowClick(string path)
        {
            if (Directory.Exists(path))
            {
                directory = path;
                FillDialog();
            }
            else
            {
                fileInput.text = Path.GetFileName(path);
            }
        }

        private void OpenParentDirectory()
        {
            // The root has no parent and stays listed.
            DirectoryInfo parent = new DirectoryInfo(directory).Parent;
            if (parent != null)
            {
                directory = parent.FullName;
                FillDialog();
            }
        }

        /// <summary>
        /// Nothing happens until a file is chosen or typed.
        /// </summary>
        private void Confirm()
        {
            if (string.IsNullOrWhiteSpace(fileInput.text))
            {
                return;
            }

            string path = Path.Combine(directory, fileInput.text);
            MonoBehaviourSingleton<pb_ModalWindow>.Instance.Hide();
            callback(path);
        }
    }
}
