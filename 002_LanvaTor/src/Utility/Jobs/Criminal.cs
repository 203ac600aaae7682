using LanvaTor.Utility.AI;
using UnityEngine;

namespace LanvaTor.Utility.Jobs
{
    public class Criminal : Job
    {
        public override void ServerCoroutine()
        {
            // NPC-only check, with a 1% chance per tick, and only while the NPC is in its Waypoint
            // state.
            if (!player.isHuman && Random.value < 0.01f && player.IsMobile() && player.svPlayer.currentState.index == StateIndex.Waypoint)
            {
                player.svPlayer.TryFindVictim();
            }
        }
    }
}
