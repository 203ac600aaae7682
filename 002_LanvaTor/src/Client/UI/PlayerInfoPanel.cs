/*
 * Fills a player detail panel with a username, a player ID and an optional Steam ID. Each copy
 * method puts one shown value on the clipboard, and one method opens the Steam profile page. All
 * of them read the Text fields, so they act on whatever Initialize last wrote.
 */
using UnityEngine;
using UnityEngine.UI;
using LanvaTor.Utility;

namespace LanvaTor.Client.UI
{
    public class PlayerInfoPanel : SubPanel
    {
        [SerializeField] private Text username;
        [SerializeField] private Text playerID;
        [SerializeField] private Text steamID;
        [SerializeField] private Text steamURL;
        [SerializeField] private Button steamURLButton;
        [SerializeField] private Button steamCopyButton;

        public void Initialize(string username, string playerID, string steamID)
        {
            this.username.text = username;
            this.playerID.text = playerID;
            // "OFF" marks a player without Steam. In that case the Steam texts are left unchanged
            // and the two Steam buttons keep their inspector interactable state.
            if (steamID != "OFF")
            {
                this.steamID.text = steamID;
                // Builds the Steam community profile address from the numeric ID.
                steamURL.text = "https://steamcommunity.com/profiles/" + steamID;
                steamURLButton.interactable = steamCopyButton.interactable = true;
            }
        }

        public void CopyUsername()
        {
            Util.CopyToClipboard(username.text);
        }

        public void CopyPlayerID()
        {
            Util.CopyToClipboard(playerID.text);
        }

        public void CopySteamID()
        {
            Util.CopyToClipboard(steamID.text);
        }

        public void CopySteamURL()
        {
            Util.CopyToClipboard(steamURL.text);
        }

        public void OpenSteamURL()
        {
            Application.OpenURL(steamURL.text);
        }
    }
}
