/*
 * Applies health values from the network to a movable entity, letting it die at zero or below and
 * refreshing the HUD's mount health while the local player drives it.
 */
using UnityEngine;
using LanvaTor.Utility.Networking;
using LanvaTor.Client;

namespace LanvaTor.Entities
{
    public class ClMovable : ClPhysical
    {
        [SerializeField] protected ShMovable movable;

        public virtual void ClUpdateHealth(float newHealth, bool activate)
        {
            // Dying runs on activation or when the entity is not already dead, so repeated
            // zero-health updates for a dead entity only store the health.
            if (newHealth <= 0 && (activate || !movable.IsDead()))
            {
                movable.ShDie();
            }
            else
            {
                movable.health = newHealth;
                if (clManager.myPlayer.IsDriving() && clManager.myPlayer.curMount == movable)
                {
                    clManager.HUD.UpdateMountHealth();
                }
            }
        }

        // Alive Movables
        public override void ClActivateEntity(MyReader reader)
        {
            base.ClActivateEntity(reader);

            ClUpdateHealth(reader.ReadSingle(), true);
        }
    }
}
