/*
 * Server-side extinguisher component that adds nothing to SvHitscan.
 */
using UnityEngine;

using LanvaTor.Utility;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.API;

namespace LanvaTor.Entities
{
    public class SvExtinguisher : SvHitscan
    {
    }
}
