/*
 * Start screen whose buttons open submenus through clManager.ShowMenu, quit the game, or load
 * scene 1 for the builder. Workshop and Upload do nothing unless Steam has initialized. On
 * Initialize it requests the latest version and news text over HTTP with RestClient. Both replies
 * arrive later through promise callbacks that write into the UI.
 */
using LanvaTor.Managers;
using LanvaTor.Steam;
using LanvaTor.Utility;
using Proyecto26;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
	public class MainMenu : Menu
	{
		[SerializeField]private ServersMenu serversMenu;
		[SerializeField]private OfflineMenu offlineMenu;
		[SerializeField]private ControlsMenu controlsMenu;
		[SerializeField]private WorkshopMenu workshopMenu;
		[SerializeField]private UploadMenu uploadMenu;
		[SerializeField]private SettingsMenu settingsMenu;
		[SerializeField]private Menu creditsMenu;
        [SerializeField] private Text newsText;
        [SerializeField] private Text versionText;

        public void Online()
        {
            manager.clManager.ShowMenu(serversMenu);
        }

        public void Offline()
        {
            manager.clManager.ShowMenu(offlineMenu);
        }

        public void Controls()
        {
            manager.clManager.ShowMenu(controlsMenu);
        }

        public void Builder()
        {
            // Loads by build index, so the builder must be scene 1 in the build settings.
            UnityEngine.SceneManagement.SceneManager.LoadScene(1);
        }

        public void Workshop()
        {
            // Returns silently, with no message, when Steam is not initialized.
            if (!SteamMain.Instance.initialized)
            {
                return;
            }

            manager.clManager.ShowMenu(workshopMenu);
        }

        public void Upload()
        {
            if (!SteamMain.Instance.initialized)
            {
                return;
            }

            manager.clManager.ShowMenu(uploadMenu);
        }

        public void Settings()
        {
            manager.clManager.ShowMenu(settingsMenu);
        }

        public void Credits()
        {
            manager.clManager.ShowMenu(creditsMenu);
        }

        public void Quit()
        {
            Application.Quit();
        }

        public override void Initialize(ShManager manager, params object[] args)
        {
            base.Initialize(manager, args);
            Debug.Log("[CLT] Main menu");
            GetVersion();
            GetNews();
        }

        void GetNews()
        {
            // The assignment returns the news text, so the label is set and logged in one
            // expression.
            RestClient.Get(Util.RandomURL(manager.NewsURL)).Then(response => Debug.Log("[CLT] News: " + (newsText.text = response.Text)));
        }

        void GetVersion()
        {
            RestClient.Get(Util.RandomURL(manager.VersionURL)).Then(response =>
            {
                // An empty reply shows an error message and leaves the version label unchanged;
                // the log below then prints that unchanged text.
                if (string.IsNullOrEmpty(response.Text))
                {
                    manager.clManager.ShowGameMessage("Unable to fetch version");
                }
                else if (response.Text.Trim() == manager.Version)
                {
                    versionText.text = response.Text.Trim();
                }
                else
                {
                    // A mismatch is shown in red, and both versions are reported to the player.
                    versionText.text = response.Text.Trim();
                    versionText.color = Color.red;
                    manager.clManager.ShowGameMessage("Your Version: " + manager.Version + " Latest Version: " + response.Text.Trim());
                }
                Debug.Log("[CLT] Version: " + versionText.text);
            });
        }
    }
}
