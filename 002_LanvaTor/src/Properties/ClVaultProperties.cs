/*
 * Component data: a bomb MeshRenderer, alarm, beep and bomb AudioSources, and explosion particles.
 */
using UnityEngine;

namespace LanvaTor.Properties
{
    public class ClVaultProperties : ClProperties
    {
        public MeshRenderer bomb;
        public AudioSource alarmSound, beepSound, bombSound;
        public ParticleSystem explosionParticles;
    }
}
