/*
 * Shared light equipable holding a Light component. Initialize removes that component from the
 * instance, and InitializeOnPlayer enables lightSource after the base setup on the player.
 */
using UnityEngine;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Required;
using LanvaTor.API;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ShLight : ShEquipable
    {
        [SerializeField]
        protected Light lightSource;

        public override void Initialize()
        {
            base.Initialize();

            // The base initialization runs before the component is destroyed and the reference
            // cleared.
            Destroy(lightSource);
            lightSource = null;
        }

        public override void InitializeOnPlayer(ShPlayer player)
        {
            base.InitializeOnPlayer(player);

            lightSource.enabled = true;
        }
    }
}
