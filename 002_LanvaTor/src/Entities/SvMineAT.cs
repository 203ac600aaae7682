/*
 * Server-side antitank mine that detonates when a collider belonging to a transport enters its
 * trigger after the game has started and the prime time has passed.
 */
using UnityEngine;

using LanvaTor.Utility;
using LanvaTor.Managers;
using LanvaTor.API;
using LanvaTor.Entities;

namespace LanvaTor.Entities
{
    public class SvMineAT : SvExplosion
    {
        protected void OnTriggerEnter(Collider collider)
        {
            if (!ShManager.gameStarted)
                return;

            // Players alone do not set it off; only colliders with a parent ShTransport do.
            if (entity && Time.time >= activateTime && collider.GetComponentInParent<ShTransport>())
            {
                entity.Destroy();
            }
        }
    }
}
