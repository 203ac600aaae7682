/*
 * Server-side contact explosive that goes off on its first collision once the game has started and
 * the prime time has passed. It tells nearby clients where it hit and then destroys itself, which
 * triggers the explosion damage in SvExplosion.Destroy. It sends no periodic updates to players.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using LanvaTor.Utility;
using LanvaTor.Utility.AI;
using LanvaTor.Utility.Jobs;
using LanvaTor.Managers;
using LanvaTor.Entities;
using LanvaTor.Required;
using LanvaTor.Client;
using LanvaTor.Collections;
using LanvaTor.Client.UI;
using UnityEngine.UI;
using LanvaTor.Client.Buttons;
using LanvaTor.API;
using LiteDB;
using System.Linq.Expressions;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json;
using Swan;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class SvContact : SvExplosion
    {
        protected void OnCollisionEnter(Collision collision)
        {
            if (!ShManager.gameStarted)
                return;

            // Unity's null check on entity and the activateTime from SvExplosion.Initialize block
            // early or stale collisions.
            if (entity && Time.time >= activateTime)
            {
                // The hit message goes out before Destroy, while the physical's position and
                // rotation can still be read.
                Send(SvSendType.LocalOthers, Channel.Reliable, (byte)SendOpcodes.ThrownHit, physical.ID, physical.GetPosition(), physical.GetRotation());

                entity.Destroy();
            }
        }

        protected override IEnumerator SendUpdatesToPlayers()
        {
            // Ends at once, so no periodic updates are streamed.
            yield break;
        }
    }
}
