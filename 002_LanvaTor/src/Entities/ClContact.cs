/*
 * ClContact subclasses ClExplosion and adds no members of its own.
 */
using UnityEngine;
using UnityEngine.Audio;
using LanvaTor.API;
using LanvaTor.Required;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ClContact : ClExplosion
    {
    }
}
