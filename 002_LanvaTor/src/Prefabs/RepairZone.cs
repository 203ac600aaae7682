/*
 * Transport zone that, on the server, heals a damaged vehicle by a tenth of its maxStat each
 * allowed tick and flashes the HUD mount health text.
 */
using LanvaTor.Client.UI;
using LanvaTor.Entities;
using UnityEngine.UI;

namespace LanvaTor.Prefabs
{
    public class RepairZone : TransportZone
    {
        protected override void ServerEffect(ShTransport transport)
        {
            if (transport.health < transport.maxStat)
            {
                transport.svTransport.Heal(transport.maxStat * 0.1f);
            }
        }

        protected override Text GetText(HUD hud)
        {
            return hud.mountHealth;
        }
    }
}
