/*
 * Shared scalable entity with no members beyond the base entity.
 */
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Parameters;
using UnityEngine;

namespace LanvaTor.Entities
{
    public class ShScalable : ShEntity
    {
    }
}
