/*
 * Component data: horn audio, collisionClips with their own collisionSource, and an EffectPrefab
 * named effectOnDestroy.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class ClMineATProperties : ClProperties
    {
        public AudioSource horn;
        public AudioClip[] collisionClips;
        public AudioSource collisionSource;
        public EffectPrefab effectOnDestroy;
    }
}
