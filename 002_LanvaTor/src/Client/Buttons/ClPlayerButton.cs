/*
 * Player list button. PlayerButtonButtons holds the labels for seven actions; RefreshActions pairs
 * each label with an optional test and a handler, and Initialize fills the row's labels from the
 * PlayerInfo. Except for view info, every action has a test that needs the local client's matching
 * permission and a target other than the local player. Vote kick, restrain, teleport and remove
 * job send a reliable message to the server carrying the target's ID. Kick and ban open menus
 * instead, and view info opens a panel in the current players menu.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using LanvaTor.Utility.Votes;
using LanvaTor.Client.UI;
using Action = LanvaTor.Utility.Action;

namespace LanvaTor.Client.Buttons
{
    #region Buttons
    public class PlayerButtonButtons : ActionableButtons
    {
        /// <summary>
        /// One translation per action below, used as the action's label.
        /// </summary>
        public Translation viewInfo;
        public Translation voteKick;
        public Translation kick;
        public Translation ban;
        public Translation restrain;
        public Translation teleport;
        public Translation removeJob;
    }
    #endregion

    public class ClPlayerButton : ClButton
    {
        [SerializeField]
        private Text steamIDLabel;

        [SerializeField]
        private Text idLabel;

        [SerializeField]
        private Text nameLabel;

        [SerializeField]
        private Text jobLabel;

        public PlayerInfo playerInfo;


        #region Action Controls

        public override void RefreshActions()
        {
            // Description: fires function after initial proceeding condition
            // Syntax: new Action(ActionsReference.reference, TestFunction, ButtonFunction));
            actions.Add(new Action(ClManager.playerButtonButtons.viewInfo, null, ViewInfoAction));
            // Each of these pairs a permission test with its handler, while view info above has no
            // test.
            actions.Add(new Action(ClManager.playerButtonButtons.voteKick, VoteKickTest, VoteKickAction));
            actions.Add(new Action(ClManager.playerButtonButtons.kick, KickTest, KickAction));
            actions.Add(new Action(ClManager.playerButtonButtons.ban, BanTest, BanAction));
            actions.Add(new Action(ClManager.playerButtonButtons.restrain, RestrainTest, RestrainAction));
            actions.Add(new Action(ClManager.playerButtonButtons.teleport, TeleportTest, TeleportAction));
            actions.Add(new Action(ClManager.playerButtonButtons.removeJob, RemoveJobTest, RemoveJobAction));
        }

        // Initialize variables
        public override void Initialize(ButtonInfo buttonInfo)
        {
            // The base call runs first, so buttonInfo is set before it is cast.
            base.Initialize(buttonInfo);

            playerInfo = (PlayerInfo)buttonInfo;

            // The Steam ID label shows the result of Right(5) on the player's steamID.
            steamIDLabel.text = playerInfo.player.steamID.Right(5);

            // The ID label shows the player's numeric ID as text.
            idLabel.text = playerInfo.player.ID.ToString();

            nameLabel.text = playerInfo.player.username;

            jobLabel.text = playerInfo.player.job.info.jobName;

            // Compares against the local player, and on a match shows the ID and name in yellow.
            if(playerInfo.player == playerInfo.manager.clManager.myPlayer)
            {
                idLabel.color = nameLabel.color = Color.yellow;
            }

            // The job label takes its colour from the job's info, in the same way as its text.
            jobLabel.color = playerInfo.player.job.info.jobColor;
        }

        // BEGIN BUTTON FUNCTIONS

        protected bool VoteKickTest() { return buttonInfo.manager.clManager.hasVoteStartPermission && playerInfo.player != buttonInfo.manager.clManager.myPlayer; }
        /// <summary>
        /// Each test needs both the permission flag and a different target, so on the local
        /// player's own row all six return false.
        /// </summary>
        protected bool KickTest() { return buttonInfo.manager.clManager.hasKickPermission && playerInfo.player != buttonInfo.manager.clManager.myPlayer; }
        protected bool BanTest() { return buttonInfo.manager.clManager.hasBanPermission && playerInfo.player != buttonInfo.manager.clManager.myPlayer; }
        protected bool RestrainTest() { return buttonInfo.manager.clManager.hasRestrainPermission && playerInfo.player != buttonInfo.manager.clManager.myPlayer; }
        protected bool TeleportTest() { return buttonInfo.manager.clManager.hasTeleportPermission && playerInfo.player != buttonInfo.manager.clManager.myPlayer; }
        protected bool RemoveJobTest() { return buttonInfo.manager.clManager.hasRemoveJobPermission && playerInfo.player != buttonInfo.manager.clManager.myPlayer; }

        /// <summary>
        /// The cast requires the current menu to be a PlayersMenu; any other menu makes it throw
        /// InvalidCastException.
        /// </summary>
        protected void ViewInfoAction() { ((PlayersMenu)buttonInfo.manager.clManager.currentMenu).PlayerInfoPanel(playerInfo); }
        /// <summary>
        /// Sends StartVote over the reliable channel with the kick vote index and the target's ID.
        /// </summary>
        protected void VoteKickAction() { buttonInfo.manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.StartVote, VoteIndex.Kick, playerInfo.player.ID); }
        /// <summary>
        /// Kick and ban open a menu for the target rather than messaging the server directly.
        /// </summary>
        protected void KickAction() { buttonInfo.manager.clManager.ShowPlayerKickMenu(playerInfo.player); }
        protected void BanAction() { buttonInfo.manager.clManager.ShowPlayerBanMenu(playerInfo.player); }
        /// <summary>
        /// Restrain, teleport and remove job each send only their opcode and the target's ID.
        /// </summary>
        protected void RestrainAction() { buttonInfo.manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Restrain, playerInfo.player.ID); }
        protected void TeleportAction() { buttonInfo.manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Teleport, playerInfo.player.ID); }
        protected void RemoveJobAction() { buttonInfo.manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.RemoveJob, playerInfo.player.ID); }

        #endregion

    }

}
