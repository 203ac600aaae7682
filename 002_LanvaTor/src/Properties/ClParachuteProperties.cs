/*
 * Component data for horn and collision audio, an engine transform, an engine sound and a lights
 * object, an integer gear count with a gearRatio, and an array of Rotor entries.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class ClParachuteProperties : ClProperties
    {
        public AudioSource horn;
        public AudioClip[] collisionClips;
        public AudioSource collisionSource;
        public Transform engineTransform;
        public GameObject lightsObject;
        public AudioSource engineSound;
        public int gears;
        public float gearRatio;
        public Rotor[] rotors;
    }
}
