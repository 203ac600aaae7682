/*
 * Parses a number from the input field, sends it to the server as a reliable Timescale message,
 * and closes the menu.
 */
using UnityEngine.UI;
using LanvaTor.Utility.Networking;
using LanvaTor.Utility;

namespace LanvaTor.Client.UI
{
    public class TimescaleMenu : Menu
    {
        public InputField inputField;

        public void SendTimescale()
        {
            var timescale = inputField.text.TryParseFloat();
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Timescale, timescale);
            DestroyMenu();
        }
    }
}
