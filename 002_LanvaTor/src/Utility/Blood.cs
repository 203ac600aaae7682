/*
 * Places the child objects of mTransform as a pool of splats at the points where the particle
 * system's particles hit colliders, using up one child per collision event; Initialize rewinds the
 * pool to its first child.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanvaTor.Utility
{
    public class Blood : MonoBehaviour
    {
        [SerializeField] Transform mTransform;
        [SerializeField] ParticleSystem particles;
        /// <summary>
        /// Reused on each collision callback; GetCollisionEvents refills it with the events for the
        /// collider that was hit.
        /// </summary>
        readonly List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();

        int index;

        public void Initialize()
        {
            index = 0;
        }

        void OnParticleCollision(GameObject other)
        {
            particles.GetCollisionEvents(other, collisionEvents);
            foreach (var e in collisionEvents)
            {
                // Once every child has been used, later events are ignored until Initialize sets
                // index back to zero.
                if (index >= mTransform.childCount) return;
                Transform mSplat = mTransform.GetChild(index);
                // A zero normal gives no direction to face, so that splat is hidden but still
                // counts as used.
                if (e.normal != Vector3.zero)
                {
                    mSplat.position = e.intersection;
                    mSplat.rotation = Quaternion.LookRotation(e.normal);
                    mSplat.gameObject.SetActive(true);
                }
                else
                {
                    mSplat.gameObject.SetActive(false);
                }
                index++;
            }
        }
    }
}
