/*
 * Gives NPC paramedics a 10% chance per tick to look for a knocked-out player when mobile,
 * untargeted and carrying a defibrillator, and starts the client's injured-tracking coroutine on
 * assignment.
 */
using LanvaTor.Entities;
using UnityEngine;

namespace LanvaTor.Utility.Jobs
{
    public class Paramedic : Job
    {
        public override void ServerCoroutine()
        {
            if (!player.isHuman && Random.value < 0.1f && player.IsMobile() && !player.svPlayer.targetEntity && player.HasItem(player.manager.defibrillator.index))
            {
                player.svPlayer.TryFindKnockedOut();
            }
        }

        public override void SetJobClient()
        {
            base.SetJobClient();
            // Runs after the base role messages, so the player sees the new role before injured
            // tracking starts.
            player.StartCoroutine(player.clPlayer.UpdateInjured());
        }
    }
}
