/*
 * Component holding a single MeshRenderer reference, assigned in the Inspector.
 */
using UnityEngine;

namespace LanvaTor.Properties
{
    public class ClTriggerProperties : ClProperties
    {
        public MeshRenderer meshRenderer;
    }
}
