using System.IO;
using LanvaTor.Managers;
using LanvaTor.Steam;
using LanvaTor.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
    /// <summary>
    /// Uploads one folder of the Workshop folder beside the game (its files, info.json and
    /// icon.jpg) to the Steam workshop. Opened from the main menu only while Steam is initialized.
    /// </summary>
    public class UploadMenu : Menu
    {
        [SerializeField] private Dropdown folderDropdown;
        [SerializeField] private InputField changeNoteInput;

        public override void Initialize(ShManager manager, params object[] args)
        {
            base.Initialize(manager, args);

            Directory.CreateDirectory(Paths.absoluteWorkshopPath);
            foreach (var folder in Directory.GetDirectories(Paths.absoluteWorkshopPath))
            {
                folderDropdown.options.Add(new Dropdown.OptionData(Path.GetFileName(folder)));
            }
            folderDropdown.RefreshShownValue();
        }

        public void Upload()
        {
            if (folderDropdown.options.Count == 0)
            {
                manager.clManager.ShowGameMessage("No folder in " + Paths.absoluteWorkshopPath);
                return;
            }

            var folder = Path.Combine(Paths.absoluteWorkshopPath, folderDropdown.options[folderDropdown.value].text);
            manager.clManager.ShowGameMessage("Uploading " + folder);
            SteamMain.Instance.Upload(folder, changeNoteInput.text, manager.clManager.ShowGameMessage);
        }
    }
}
