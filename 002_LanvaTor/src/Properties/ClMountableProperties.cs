/*
 * Component holding only a horn AudioSource, serialized for the Inspector; it has no behaviour.
 */
using UnityEngine;

namespace LanvaTor.Properties
{
    public class ClMountableProperties : ClProperties
    {
        public AudioSource horn;
    }
}
