/*
 * Client-side shield component, adding nothing to ClEquipable.
 */
using UnityEngine;
using UnityEngine.UI;

using LanvaTor.Utility;
using LanvaTor.Entities;
using LanvaTor.Managers;

namespace LanvaTor.Entities
{
    public class ClShield : ClEquipable
    {
    }
}
