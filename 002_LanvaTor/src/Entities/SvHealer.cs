/*
 * Server-side healer component, adding nothing to SvHitscan.
 */
using UnityEngine;

using LanvaTor.Utility;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.API;

namespace LanvaTor.Entities
{
    public class SvHealer : SvHitscan
    {
    }
}
