/*
 * Client-side usable-item component with no members beyond those of ClEquipable.
 */
using UnityEngine;
using UnityEngine.UI;

using LanvaTor.Utility;
using LanvaTor.Client.UI;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ClUsable : ClEquipable
    {
    }
}
