/*
 * Connects to a typed host and port. A port that is not a number from 0 to 65535 leaves the menu
 * open and does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
	public class DirectConnectMenu : Menu
	{
        [SerializeField]private InputField hostInput;
		[SerializeField]private InputField portInput;

        public void Connect()
        {
			if(ushort.TryParse(portInput.text, out ushort port))
			{
				DestroyMenu();
				manager.InitializeClient(hostInput.text, port, "Direct Connection");
			}
        }
	}
}
