/*
 * Component holding only a horn AudioSource, serialized for the Inspector; it has no behaviour.
 */
using UnityEngine;

namespace LanvaTor.Properties
{
    public class ClWearableProperties : ClProperties
    {
        public AudioSource horn;
    }
}
