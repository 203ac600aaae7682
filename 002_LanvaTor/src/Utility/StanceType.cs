/*
 * Describes one stance: its StanceIndex, a capsule height, a Vector3 offset, an input value, and
 * the flags setable, ragdoll and fixedForward, all stored by the constructor as given.
 */
using LanvaTor.Required;
using UnityEngine;

namespace LanvaTor.Utility
{
    public sealed class StanceType
    {
        public StanceIndex index;

        public float capsuleHeight;
        public Vector3 offset;
        public float input;
        public bool setable;
        public bool ragdoll;
        public bool fixedForward;

        public StanceType(StanceIndex index, float capsuleHeight, Vector3 offset, float input,
            bool setable, bool ragdoll, bool fixedForward)
        {
            this.index = index;
            this.capsuleHeight = capsuleHeight;
            this.offset = offset;
            this.input = input;
            this.setable = setable;
            this.ragdoll = ragdoll;
            this.fixedForward = fixedForward;
        }
    }
}
