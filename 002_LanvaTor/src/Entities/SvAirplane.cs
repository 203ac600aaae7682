/*
 * Declares no members, so it behaves exactly as SvFixedWing.
 */
using UnityEngine;
using LanvaTor.Required;
using LanvaTor.API;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Server;

namespace LanvaTor.Entities
{
    public class SvAirplane : SvFixedWing
    {
    }
}
