/*
 * Client-side hitscan component that adds nothing to ClUsable.
 */
using UnityEngine;

using LanvaTor.Utility;
using LanvaTor.Entities;
using LanvaTor.Managers;

namespace LanvaTor.Entities
{
    public class ClHitscan : ClUsable
    {
    }
}
