/*
 * Component data for horn, collision and engine audio, a skidSound source, the engine transform, a
 * lights object, and an integer gear count with a gearRatio.
 */
using UnityEngine;

namespace LanvaTor.Properties
{
    public class ClSteerableProperties : ClProperties
    {
        public AudioSource horn;
        public AudioClip[] collisionClips;
        public AudioSource collisionSource;
        public Transform engineTransform;
        public GameObject lightsObject;
        public AudioSource engineSound;
        public int gears;
        public float gearRatio;
        public AudioSource skidSound;
    }
}
