/*
 * A rotor strike while the helicopter is piloted deals 400 collision damage after the regular base
 * collision damage. The damage goes to the struck ShDestroyable, credited to the pilot, or to the
 * helicopter itself when the other collider has none.
 */
using UnityEngine;
using LanvaTor.Required;
using LanvaTor.API;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Server;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
    public class SvHelo : SvAircraft
    {
        public ShHelo helo;

		protected override void OnCollisionEnter(Collision collision)
		{
            if (!ShManager.gameStarted) return;
            base.OnCollisionEnter(collision);
            ShPlayer controller = movable.ActiveController();
            // Only the first contact point is checked, so a rotor hit counts only when that
            // contact's own collider is rotorCollider.
            if (!controller || collision.GetContact(0).thisCollider != helo.rotorCollider) return;
            ShDestroyable destroyable = collision.collider.GetComponent<ShDestroyable>();
            if (destroyable)
            {
                destroyable.svDestroyable.Damage(DamageIndex.Collision, 400, controller);
            }
            else
            {
                Damage(DamageIndex.Collision, 400);
            }
        }
    }
}
