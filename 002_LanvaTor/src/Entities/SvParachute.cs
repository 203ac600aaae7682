/*
 * Destroys the parachute after any collision's base damage, and in any physics step where it is
 * underwater or has no controller.
 */
using UnityEngine;
using LanvaTor.Required;
using LanvaTor.API;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Server;

namespace LanvaTor.Entities
{
    public class SvParachute : SvFixedWing
    {
        protected override void OnCollisionEnter(Collision collision)
        {
            if (!ShManager.gameStarted) return;
            base.OnCollisionEnter(collision);
            entity.Destroy();
        }

        void FixedUpdate()
        {
            if (transport.isUnderwater || !transport.ActiveController())
            {
                entity.Destroy();
            }
        }
    }
}
