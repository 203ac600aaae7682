/*
 * Server-side hitscan component with no members beyond those of SvUsable.
 */
using UnityEngine;

using LanvaTor.Utility;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.API;

namespace LanvaTor.Entities
{
    public class SvHitscan : SvUsable
    {
    }
}
