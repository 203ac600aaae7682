/*
 * Client-side light component that adds nothing to ClEquipable.
 */
using UnityEngine;
using UnityEngine.UI;

using LanvaTor.Utility;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ClLight : ClEquipable
    {
    }
}
