using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using UnityEngine;
using LanvaTor.Utility.AI;
using LanvaTor.Client;

namespace LanvaTor.Entities 
{
    // This class is for planting seeds
    public class ClSeed : ClPlaceable
    {
    }
}
