/*
 * Gives NPC firefighters a 10% chance per tick to look for a fire when mobile, untargeted and
 * carrying an extinguisher, and starts the client's fire-updating coroutine on assignment.
 */
using LanvaTor.Entities;
using UnityEngine;

namespace LanvaTor.Utility.Jobs
{
    public class Firefighter : Job
    {
        public override void ServerCoroutine()
        {
            if (!player.isHuman && Random.value < 0.1f && player.IsMobile() && !player.svPlayer.targetEntity && player.HasItem(player.manager.extinguisher.index))
            {
                player.svPlayer.TryFindFire();
            }
        }

        public override void SetJobClient()
        {
            base.SetJobClient();
            // Runs after the base role messages, so the player sees the new role before fire
            // tracking starts.
            player.StartCoroutine(player.clPlayer.UpdateFires());
        }
    }
}
