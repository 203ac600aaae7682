/*
 * Holds a transform together with a position and a rotation stored for it.
 */
using UnityEngine;

namespace LanvaTor.Utility
{
    public class BodyPart
    {
        public UnityEngine.Transform mTransform;
        public UnityEngine.Vector3 storedPosition;
        public UnityEngine.Quaternion storedRotation;
    }
}
