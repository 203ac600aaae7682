/*
 * Lists every human entity as a player button and offers server info, missions and admin actions.
 * Refill with an ShPlayer removes and recreates only that player's button, while no argument
 * rebuilds the whole list. Only one player info panel exists at a time.
 */
using LanvaTor.Client.Buttons;
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
    public class PlayersMenu : ListMenu
    {
        [SerializeField] protected Button adminButton;
        [SerializeField] private PlayerInfoPanel playerInfoPanel;

        private PlayerInfoPanel currentPlayerInfoPanel;

        public void PlayerInfoPanel(PlayerInfo playerButton)
        {
            // A second request while a panel is open is ignored.
            if (!currentPlayerInfoPanel)
            {
                currentPlayerInfoPanel = Instantiate(playerInfoPanel, transform, false);
                // The ID is converted to text for display.
                currentPlayerInfoPanel.Initialize(playerButton.player.username, playerButton.player.ID.ToString(), playerButton.player.steamID);
            }
        }

        public void MissionsMenu()
        {
            manager.clManager.ShowMissionsMenu();
        }

        public void ServerInfo()
        {
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.RequestServerInfo);
            // The menu closes without waiting for the server's reply.
            DestroyMenu();
        }

        public void AdminMenu()
        {
            manager.clManager.ShowAdminMenu();
        }

        public override void ClearButtons(params object[] args)
        {
            // args[0] = ShPlayer Specific Player

            ShPlayer player;
            if (args.Length > 0)
            {
                // Anything that is not an ShPlayer becomes null and clears every button.
                player = args[0] as ShPlayer;
            }
            else
            {
                player = null;
            }

            // Walks backwards so RemoveAt does not skip the next button.
            for (int i = buttonList.Count - 1; i >= 0; i--)
            {
                var button = buttonList[i];

                if (player)
                {
                    // When one player is given, non-player buttons and other players' buttons are
                    // kept.
                    if (!(button is ClPlayerButton playerButton) || playerButton.playerInfo.player != player)
                    {
                        continue;
                    }
                }

                Destroy(button.gameObject);
                buttonList.RemoveAt(i);
            }
        }

        public override void FillButtons(params object[] args)
        {
            // args[0] = ShPlayer Specific Player

            ShPlayer player;

            if (args.Length > 0)
            {
                player = args[0] as ShPlayer;
            }
            else
            {
                player = null;
            }

            // Only EntityCollections.Humans is listed. With a player given, only that player gets
            // a button, and only if it is in that collection.
            foreach (var shPlayer in EntityCollections.Humans)
            {
                if (!player || shPlayer == player)
                {
                    CreateButton(new PlayerInfo(manager, contentPanel, shPlayer));
                }
            }
        }
    }
}
