/*
 * In-game pause screen offering disconnect (which reloads the game), suicide, and the controls and
 * settings submenus.
 */
using LanvaTor.Utility.Networking;
using UnityEngine;

namespace LanvaTor.Client.UI
{
	public class PauseMenu : Menu
	{
        [SerializeField]private ControlsMenu controlsMenu;
        [SerializeField]private SettingsMenu settingsMenu;

        public void Disconnect()
        {
            manager.clManager.ReloadGame();
        }

        public void Suicide()
        {
            // Dead or cuffed players get a local message and no request is sent. Otherwise the
            // server receives a reliable Suicide opcode.
            if (manager.clManager.myPlayer.IsDead())
            {
                manager.clManager.ShowGameMessage("Already dead");
                return;
            }
            else if (manager.clManager.myPlayer.IsRestrained())
            {
                manager.clManager.ShowGameMessage("Cannot suicide when cuffed");
                return;
            }

            // The menu stays open after sending.
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Suicide);
        }

        public void Controls()
        {
            manager.clManager.ShowMenu(controlsMenu);
        }

        public void Settings()
        {
            manager.clManager.ShowMenu(settingsMenu);
        }
    }
}
