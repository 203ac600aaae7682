/*
 * Component holding only a horn AudioSource, serialized for the Inspector; it has no behaviour.
 */
using UnityEngine;

namespace LanvaTor.Properties
{
    public class ClItemProperties : ClProperties
    {
        public AudioSource horn;
    }
}
