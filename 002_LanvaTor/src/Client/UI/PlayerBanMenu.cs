/*
 * Sends a reliable Ban request with the target's ID and the typed reason. The menu stays open
 * until it is closed or the target disappears.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility.Networking;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
	public class PlayerBanMenu : PlayerMenu
	{
        [SerializeField]private InputField reasonInput;

        public void Ban()
        {
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Ban, targetPlayer.ID, reasonInput.text);
        }
    }
}
