/*
 * Shared shield equipable. When put on a player, it builds a separate object on the shield layer,
 * parented to the player's rotation transform, with a box collider sized from the item's own
 * BoxCollider. That object is destroyed with the item.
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
    public class ShShield : ShEquipable
    {
        private GameObject playerShield;

        public override void InitializeOnPlayer(ShPlayer player)
        {
            // Built before the base call, so player.shieldCollider exists when the base setup
            // runs.
            playerShield = new GameObject();
            playerShield.layer = LayerIndex.shieldLayer; //Server Collider
            Transform spineCol = playerShield.GetComponent<Transform>();
            // False keeps the local transform, so the object sits at the parent's origin before
            // the tilt is applied.
            spineCol.SetParent(player.GetRotationT(), false);
            spineCol.localRotation = Quaternion.Euler(-9,0,0);
            player.shieldCollider = playerShield.AddComponent<BoxCollider>();
            // Requires a BoxCollider on this item; without one, reading its size throws.
            BoxCollider col = this.GetComponent<BoxCollider>();
            player.shieldCollider.size = col.size;
            // Fixed offset from the rotation transform, placing the box in front of the player.
            player.shieldCollider.center = new Vector3(0, -0.18f, 1.75f);

            base.InitializeOnPlayer(player);
        }

        protected void OnDestroy()
        {
            // Unity's null check skips the step if the shield object was never made or is already
            // gone.
            if (playerShield)
            {
                Destroy(playerShield);
                playerShield = null;
            }
        }
    }
}
