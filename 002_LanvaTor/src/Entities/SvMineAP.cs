/*
 * Server-side antipersonnel mine that detonates when any player's collider enters its trigger
 * after the game has started and its prime time has passed.
 */
using UnityEngine;

using LanvaTor.Utility;
using LanvaTor.Managers;
using LanvaTor.API;
using LanvaTor.Entities;

namespace LanvaTor.Entities
{
    public class SvMineAP : SvExplosion
    {
        protected void OnTriggerEnter(Collider collider)
        {
            if (!ShManager.gameStarted)
                return;

            if (entity && Time.time >= activateTime && collider.GetComponentInParent<ShPlayer>())
            {
                // Destroying the entity runs SvExplosion.Destroy, which applies the blast damage.
                entity.Destroy();
            }
        }
    }
}
