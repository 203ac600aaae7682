/*
 * Component data for horn and collision audio, an engine transform and engine sound, a lights
 * object, and an integer gear count with a gearRatio.
 */
using UnityEngine;

namespace LanvaTor.Properties
{
    public class ClWheeledProperties : ClProperties
    {
        public AudioSource horn;
        public AudioClip[] collisionClips;
        public AudioSource collisionSource;
        public Transform engineTransform;
        public GameObject lightsObject;
        public AudioSource engineSound;
        public int gears;
        public float gearRatio;
    }
}
