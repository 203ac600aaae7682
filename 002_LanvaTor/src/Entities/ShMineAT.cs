/*
 * Shared antitank mine type with no members of its own.
 */
using UnityEngine;

using LanvaTor.Utility;
using LanvaTor.Entities;
using LanvaTor.Managers;

namespace LanvaTor.Entities
{
    public class ShMineAT : ShExplosion
    {
    }
}
