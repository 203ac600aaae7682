/*
 * ClTracked subclasses ClWheeled and adds no members, keeping all inherited wheeled behavior.
 */
using UnityEngine;
using UnityEngine.Audio;
using LanvaTor.API;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Client.Buttons;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ClTracked : ClWheeled
    {
    }
}
