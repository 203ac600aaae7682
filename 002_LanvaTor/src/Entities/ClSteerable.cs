/*
 * Produces tire skid audio and tire smoke from per-wheel slip, measured on each movement step.
 * Initialize derives both thresholds from the rigidbody mass, so it must run before MoveOn. MoveOn
 * sums the slip over grounded wheels and picks the skid clip for the surface under the wheel that
 * slips most. It then sets mute and volume from how far the total exceeds the skid threshold.
 * TurnOn and TurnOff start and stop the skid source, while MoveOn only mutes it.
 */
using UnityEngine;
using UnityEngine.Audio;
using LanvaTor.API;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Client.Buttons;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ClSteerable : ClWheeled
    {
        [SerializeField]
        protected ShSteerable steerable;

        public AudioSource skidSound;

        float skidThreshold;
        float smokeThreshold;

        public override void Initialize()
        {
            // Slip is weighted by wheel force, so the thresholds scale with mass. For example, a
            // 1000 kg body gives 11000 for skid sound and 7150 for smoke.
            skidThreshold = 11f * physical.positionRB.mass;
            smokeThreshold = skidThreshold * .65f;

            base.Initialize();
        }

        public override void TurnOn()
        {
            if (!skidSound.isPlaying)
                skidSound.Play();

            base.TurnOn();
        }

        public override void TurnOff()
        {
            if (skidSound.isPlaying)
                skidSound.Stop();

            base.TurnOff();
        }

        public override void MoveOn()
        {
            float totalSlip = 0;
            float maxSlip = 0;
            AudioClip clipSelected = null;

            foreach (var wheel in steerable.wheels)
            {
                if (wheel.GetGroundHit(out WheelHit hit))
                {
                    // Adds both slip directions and weights them by contact force. For example,
                    // slips of 0.2 and 0.3 under a 5000 N force give 2500.
                    float slip = (Mathf.Abs(hit.forwardSlip) + Mathf.Abs(hit.sidewaysSlip)) * hit.force;
                    // Smoke is decided per wheel against the lower threshold, and only on surface
                    // tags that have a particle buffer.
                    if (slip > smokeThreshold && clManager.tireSmoke.TryGetValue(hit.collider.tag, out ParticleBuffer particle))
                    {
                        particle.Execute( hit.point, hit.normal);
                    }
                    if(slip > maxSlip)
                    {
                        maxSlip = slip;
                        // If the tag has no skid clip, TryGetValue sets clipSelected to null and
                        // replaces any earlier choice.
                        clManager.skid.TryGetValue(hit.collider.tag, out clipSelected);
                    }
                    totalSlip += slip;
                }
            }
            if (totalSlip > skidThreshold)
            {
                // Play is called only when the clip changes, so an unchanged clip keeps playing
                // without restarting.
                if(skidSound.clip != clipSelected)
                {
                    skidSound.clip = clipSelected;
                    skidSound.Play();
                }
                skidSound.mute = false;
                // Volume grows linearly with the excess over the threshold. For example, a total
                // of 21000 against 11000 gives 0.0001 * 10000 = 1.0.
                skidSound.volume = 0.0001f * (totalSlip - skidThreshold);
            }
            else
                skidSound.mute = true;

            base.MoveOn();
        }
    }
}
