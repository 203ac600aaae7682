/*
 * Component data for horn, collision, engine and skid audio, the engine transform, a lights
 * object, an integer gear count with a gearRatio, and an array of wheel model transforms.
 */
using UnityEngine;

namespace LanvaTor.Properties
{
    public class ClVehicleProperties : ClProperties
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
        public Transform[] wheelsModels;
    }
}
