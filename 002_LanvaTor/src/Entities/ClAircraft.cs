/*
 * Spins each serialized rotor hub about its own axis by an angle of 20 × currentRPM per call, then
 * runs the base engine-sound update.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Entities
{
    public class ClAircraft : ClTransport
    {
        [SerializeField]
        protected Rotor[] rotors;

        public override void MoveOn()
        {
            foreach (Rotor rotor in rotors)
            {
                rotor.rotorHubT.localRotation *= Quaternion.AngleAxis(currentRPM*20, rotor.axis);
            }
            base.MoveOn();
        }
    }
}
