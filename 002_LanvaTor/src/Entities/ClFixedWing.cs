/*
 * Declares no members, so it keeps ClAircraft's rotor spin and engine sound.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Entities
{
    public class ClFixedWing : ClAircraft
    {
    }
}
