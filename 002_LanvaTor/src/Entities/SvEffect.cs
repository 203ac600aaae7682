/*
 * When destroyed, applies the effect given by effectIndex within radius through EffectRadius, then
 * runs the base destruction.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using LanvaTor.API;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using LanvaTor.Collections;
using LanvaTor.Required;

namespace LanvaTor.Entities
{
    public class SvEffect : SvThrown
    {
        public byte effectIndex;
        public float radius;

        public override void Destroy()
        {
            EffectRadius(effectIndex, radius);

            base.Destroy();
        }
    }
}
