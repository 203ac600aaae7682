/*
 * Police NPCs carrying handcuffs have a 20% chance per tick to search for a criminal. On an AI
 * reset they first try to attack their spawner, and only fall back to Stop or Waypoint when that
 * fails.
 */
using UnityEngine;

namespace LanvaTor.Utility.Jobs
{
    public class Police : Job
    {
        public override void ServerCoroutine()
        {
            if (!player.isHuman && Random.value < 0.2f && player.IsMobile() && !player.svPlayer.targetEntity && player.HasItem(player.manager.handcuffs.index))
            {
                player.svPlayer.TryFindCriminal();
            }
        }

        public override void ResetJobAI()
        {
            if (!SetSpawnTarget())
            {
                base.ResetJobAI();
            }
        }
    }
}
