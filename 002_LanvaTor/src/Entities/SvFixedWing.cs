/*
 * Declares no members, so it behaves exactly as SvAircraft.
 */
using UnityEngine;
using LanvaTor.Required;
using LanvaTor.API;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Server;

namespace LanvaTor.Entities
{
    public class SvFixedWing : SvAircraft
    {
    }
}
