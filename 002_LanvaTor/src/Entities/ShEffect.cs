/*
 * ShEffect subclasses ShThrown without adding members, so all its behavior is inherited.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using LanvaTor.API;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using LanvaTor.Collections;
using LanvaTor.Required;

namespace LanvaTor.Entities
{
    public class ShEffect : ShThrown
    {
    }
}
