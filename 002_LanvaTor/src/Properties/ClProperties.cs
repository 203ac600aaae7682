/*
 * Abstract, empty MonoBehaviour base; only its concrete subclasses can be attached as components.
 */
using UnityEngine;

namespace LanvaTor.Properties
{
    public abstract class ClProperties : MonoBehaviour
    {
    }
}
