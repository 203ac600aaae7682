/*
 * Replaces the periodic state sender with a coroutine that ends at once. As a result, a bullet
 * sends no state packets and buffers no history.
 */
using System.Collections;
using System.Collections.Generic;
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
    public class SvBullet : SvThrown
    {
        protected override IEnumerator SendUpdatesToPlayers()
        {
            yield break;
        }
    }
}
