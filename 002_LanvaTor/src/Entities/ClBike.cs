/*
 * ClBike subclasses ClSteerable without adding members, so every behavior is inherited.
 */
using UnityEngine;
using UnityEngine.Audio;
using LanvaTor.Required;
using LanvaTor.Client.Buttons;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ClBike : ClSteerable
    {
    }
}
