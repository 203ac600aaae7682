using System;
using UnityEngine;

namespace LanvaTor.Utility
{
    /// <summary>
    /// A ring of particle effects (smoke, debris, hits) placed in the scene, reused in turn.
    /// </summary>
    [Serializable]
    public class ParticleBuffer
    {
        public ParticleSystem[] particles = new ParticleSystem[0];

        private int next;

        /// <summary>
        /// Plays the next effect at position, facing along normal.
        /// </summary>
        public void Execute(Vector3 position, Vector3 normal)
        {
            if (particles.Length == 0)
            {
                return;
            }

            var effect = particles[next];
            next = (next + 1) % particles.Length;

            effect.transform.position = position;
            if (normal != Vector3.zero)
            {
                effect.transform.rotation = Quaternion.LookRotation(normal);
            }
            effect.gameObject.SetActive(true);

            // Rewinds a slot that is still playing from its previous turn.
            effect.Simulate(0f, true, true);
            effect.Play();
        }
    }
}
