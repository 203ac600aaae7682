/*
 * Sends a reliable Kick request with the target's ID and the typed reason. The menu stays open
 * until it is closed or the target disappears.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility.Networking;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
	public class PlayerKickMenu : PlayerMenu
	{
        [SerializeField]private InputField reasonInput;

        public void Kick()
        {
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Kick, targetPlayer.ID, reasonInput.text);
        }
    }
}
