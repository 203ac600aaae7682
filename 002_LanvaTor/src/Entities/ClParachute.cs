/*
 * Declares no members, so it behaves exactly as ClFixedWing.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Entities
{
    public class ClParachute : ClFixedWing
    {
    }
}
