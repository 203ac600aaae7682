using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Entities
{
    /// <summary>
    /// Parachute flies on the fixed-wing model with no additions.
    /// </summary>
    public class ShParachute : ShFixedWing
    {
    }
}
