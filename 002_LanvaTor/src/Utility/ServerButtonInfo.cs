/*
 * Extends ButtonInfo with a ServerData; the constructor does not set ping, so it reads zero until
 * assigned.
 */
using LanvaTor.Managers;
using LanvaTor.Utility.Networking;
using UnityEngine;

namespace LanvaTor.Utility
{
    public class ServerButtonInfo : ButtonInfo
    {
        public ServerData serverData;
        public int ping;

        public ServerButtonInfo(ShManager manager, RectTransform parent, ServerData serverData) : base(manager, parent)
        {
            this.serverData = serverData;
        }
    }
}
