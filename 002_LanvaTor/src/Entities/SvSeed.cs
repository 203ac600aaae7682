/*
 * Declares SvSeed, a SvPlaceable subclass that adds no members.
 */
using UnityEngine;
using LanvaTor.Collections;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using LanvaTor.Managers;

namespace LanvaTor.Entities
{
    public class SvSeed : SvPlaceable
    {
    }
}
