/*
 * Shared explosive thrown type, adding nothing to ShThrown.
 */
using UnityEngine;

using LanvaTor.Utility;
using LanvaTor.Managers;
using LanvaTor.API;
using LanvaTor.Entities;

namespace LanvaTor.Entities
{
    public class ShExplosion : ShThrown
    {

    }
}
