/*
 * Handles a bullet's collisions. The server applies gun damage to any movable that is hit and
 * destroys the bullet. A client only plays an effect at the first contact point. It uses the hit
 * movable's own hit effect, or debris when the bullet strikes default-layer geometry.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using LanvaTor.API;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using LanvaTor.Collections;
using LanvaTor.Required;

namespace LanvaTor.Entities
{
    public class ShBullet : ShThrown
    {
        [SerializeField]
        protected float damage;

        /// <summary>
        /// Single-slot buffer reused so that GetContacts fills only the first contact without
        /// allocating on each hit.
        /// </summary>
        readonly ContactPoint[] contacts = new ContactPoint[1];
        protected void OnCollisionEnter(Collision collision)
        {
            if (!ShManager.gameStarted) return;

            if (manager.isServer)
            {
                if (collision.collider.GetComponentInParent<ShMovable>() is ShMovable movable)
                    movable.svMovable.Damage(DamageIndex.Gun, damage, svThrown.thrower, collision.collider);

                // The bullet is destroyed on any server collision, whether or not a movable was
                // hit.
                Destroy();
            }
            else
            {
                collision.GetContacts(contacts);
                
                if (collision.collider.GetComponentInParent<ShMovable>() is ShMovable movable)
                    manager.clManager.hitEffects[movable.GetHitEffect(collision.collider, DamageIndex.Gun)].Execute(contacts[0].point, contacts[0].normal);
                else if (collision.transform.gameObject.layer == LayerIndex.defaultLayer)
                    manager.clManager.debrisBuffer.Execute(contacts[0].point, contacts[0].normal);
            }
        }
    }
}
