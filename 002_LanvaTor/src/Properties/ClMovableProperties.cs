/*
 * Holds a horn AudioSource plus collisionClips and a separate collisionSource AudioSource, all
 * serialized.
 */
using UnityEngine;

namespace LanvaTor.Properties
{
    public class ClMovableProperties : ClProperties
    {
        public AudioSource horn;
        public AudioClip[] collisionClips;
        public AudioSource collisionSource;
    }
}
