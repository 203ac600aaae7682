/*
 * Server-side equipable component with no members beyond those of SvItem.
 */
using UnityEngine;

using LanvaTor.Utility;
using LanvaTor.Entities;
using LanvaTor.Managers;

namespace LanvaTor.Entities
{
    public class SvEquipable : SvItem
    {
    }
}
