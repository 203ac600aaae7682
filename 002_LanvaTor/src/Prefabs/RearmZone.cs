/*
 * Transport zone that calls Rearm with 0.1 on the server each allowed tick and flashes the HUD
 * mount ammo text.
 */
using LanvaTor.Client.UI;
using LanvaTor.Entities;
using UnityEngine.UI;

namespace LanvaTor.Prefabs
{
    public class RearmZone : TransportZone
    {
        protected override void ServerEffect(ShTransport transport)
        {
            transport.svTransport.Rearm(0.1f);
        }

        protected override Text GetText(HUD hud)
        {
            return hud.mountAmmo;
        }
    }
}
