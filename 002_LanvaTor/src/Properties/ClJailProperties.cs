/*
 * Concrete ClProperties subclass that adds no fields or behaviour to its abstract base.
 */
using UnityEngine;

namespace LanvaTor.Properties
{
    public class ClJailProperties : ClProperties
    {
    }
}
