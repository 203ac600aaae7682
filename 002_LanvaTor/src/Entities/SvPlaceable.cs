using UnityEngine;
using LanvaTor.Collections;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using LanvaTor.Managers;

namespace LanvaTor.Entities {
	// These objects are in your inventory and when you use them they will be placed
	// Requires ShEntity and SvEntity
    public class SvPlaceable : SvUsable
    {
    }
}
