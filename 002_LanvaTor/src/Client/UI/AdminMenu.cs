/*
 * Admin menu buttons: one opens the time-scale submenu, and the other two each send a bare opcode
 * to the server and close this menu.
 */
using LanvaTor.Utility.Networking;
using UnityEngine;

namespace LanvaTor.Client.UI
{
    /// <summary>
    /// Server-wide admin actions; the server checks the sender's permission for each.
    /// </summary>
    public class AdminMenu : Menu
    {
        [SerializeField] private TimescaleMenu timescaleMenu;

        public void Timescale()
        {
            manager.clManager.ShowMenu(timescaleMenu);
        }

        public void SaveAll()
        {
            // The menu closes right after sending, without waiting for a reply.
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.SaveAll);
            DestroyMenu();
        }

        public void StopServer()
        {
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.StopServer);
            DestroyMenu();
        }
    }
}
