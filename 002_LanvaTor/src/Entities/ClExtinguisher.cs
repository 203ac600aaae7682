/*
 * Client-side extinguisher component that adds nothing to ClHitscan.
 */
using UnityEngine;
using UnityEngine.UI;

using LanvaTor.Utility;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ClExtinguisher : ClHitscan
    {
    }
}
