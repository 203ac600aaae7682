/*
 * ClWheeled subclasses ClTransport and adds no members, so everything is inherited.
 */
using UnityEngine;
using UnityEngine.Audio;
using LanvaTor.API;
using LanvaTor.Managers;
using LanvaTor.Client.Buttons;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ClWheeled : ClTransport
    {
    }
}
