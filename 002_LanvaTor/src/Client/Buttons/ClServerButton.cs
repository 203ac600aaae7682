/*
 * Server browser button. Initialize casts its info to ServerButtonInfo, picks a status icon and
 * fills the name, player count, difficulty and ping labels. It then moves the button so that its
 * siblings stay ordered by ping. Joining closes the current menu and starts the client with the
 * server's IP, port and name, and the info action opens a panel in the servers menu.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Client.UI;
using Action = LanvaTor.Utility.Action;

namespace LanvaTor.Client.Buttons
{
    #region Buttons
    /// <summary>
    /// Labels for the join and info actions.
    /// </summary>
    public class ServerButtonButtons : ActionableButtons
    {
        public Translation joinServer;
        public Translation serverInfo;
    }
    #endregion

    public class ClServerButton : ClButton
    {
        [SerializeField]
        private Sprite lockIcon;
        [SerializeField]
        private Sprite officialIcon;

        [SerializeField]
        private Image statusImage;

        [SerializeField]
        private Text serverNameLabel;

        [SerializeField]
        private Text playersLabel;

        [SerializeField]
        private Text difficultyLabel;

        [SerializeField]
        private Text pingLabel;

        ServerButtonInfo serverInfo;

        public override void RefreshActions()
        {
            actions.Add(new Action(ClManager.serverButtonButtons.joinServer, null, JoinServerAction));
            actions.Add(new Action(ClManager.serverButtonButtons.serverInfo, null, ServerInfoAction));

        }

        public override void Initialize(ButtonInfo buttonInfo)
        {
            base.Initialize(buttonInfo);

            serverInfo = (ServerButtonInfo)buttonInfo;

            // Whitelisted takes the lock icon ahead of the official one, and with neither flag the
            // icon is hidden.
            if (serverInfo.serverData.Whitelisted)
                statusImage.sprite = lockIcon;
            else if (serverInfo.serverData.Official)
                statusImage.sprite = officialIcon;
            else
                statusImage.enabled = false;

            serverNameLabel.text = serverInfo.serverData.Name;
            // Shown as count/max, for example 12/32.
            playersLabel.text = serverInfo.serverData.PlayerCount + "/" + serverInfo.serverData.MaxPlayers;
            // Difficulty is a fraction shown as a rounded percent, so 0.756 gives 76%.
            difficultyLabel.text = Mathf.RoundToInt(serverInfo.serverData.Difficulty * 100f) + "%";
            pingLabel.text = serverInfo.ping.ToString();

            int siblingIndex = 0;
            // Stops at the first server button whose ping is at least this one's. Children without
            // the component are counted past. With siblings at 20 and 50 and a ping of 40, the
            // index is 1.
            foreach (Transform child in buttonInfo.parent)
            {
                var serverButton = child.GetComponent<ClServerButton>();
                if (serverButton && serverButton.serverInfo.ping >= serverInfo.ping) break;
                siblingIndex++;
            }
            buttonTransform.SetSiblingIndex(siblingIndex);
        }

        /// <summary>
        /// Closes the current menu first, then starts the client with the server's IP, port and
        /// name.
        /// </summary>
        protected void JoinServerAction()
        {
            buttonInfo.manager.clManager.DestroyCurrentMenu();
            var server = serverInfo.serverData;
            buttonInfo.manager.InitializeClient(server.Ip, server.Port, server.Name);
        }

        /// <summary>
        /// The cast requires the current menu to be a ServersMenu; any other menu makes it throw
        /// InvalidCastException.
        /// </summary>
        protected void ServerInfoAction()
        {
            ((ServersMenu)buttonInfo.manager.clManager.currentMenu).ServerInfoPanel(serverInfo);
        }

    }
}
