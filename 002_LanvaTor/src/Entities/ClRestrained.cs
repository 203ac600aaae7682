/*
 * Declares ClRestrained as a ClUsable subclass that adds no members.
 */
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using UnityEngine;
using LanvaTor.Utility.AI;
using LanvaTor.Client;

namespace LanvaTor.Entities {
    public class ClRestrained : ClUsable
    {
    }
}
