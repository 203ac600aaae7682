/*
 * Server-side detonator component, adding nothing to SvUsable.
 */
using UnityEngine;

using LanvaTor.Utility;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.API;

namespace LanvaTor.Entities
{
    public class SvDetonator : SvUsable
    {

    }
}
