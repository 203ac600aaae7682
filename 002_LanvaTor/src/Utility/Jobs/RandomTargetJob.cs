/*
 * Gives a job a random target player. SetTargetPlayer resets the current target, then makes up to
 * ten random draws: from random humans when at least three exist, otherwise from random AI
 * players. It keeps the first draw that passes ValidTarget and then calls FoundTarget. Removing
 * the job resets the target.
 */
using UnityEngine;
using LanvaTor.Collections;
using LanvaTor.Entities;

namespace LanvaTor.Utility.Jobs
{
    public abstract class RandomTargetJob : Job
    {
        [System.NonSerialized] public ShPlayer targetPlayer;

        private delegate ShPlayer GetRandomPlayer();

        public abstract void ResetTarget();

        protected abstract void FoundTarget();

        protected virtual bool ValidTarget(ShPlayer player)
        {
            // A valid target exists, is active and enabled, is alive, and has a wanted level of at
            // least the job's attackLevel.
            return player && player.isActiveAndEnabled && !player.IsDead() && (player.wantedLevel >= info.attackLevel);
        }

        // Never target the job holder itself
        protected virtual void SetTargetPlayer()
        {
            ResetTarget();

            GetRandomPlayer func;

            if (EntityCollections.Humans.Count >= 3)
                func = player.svPlayer.svManager.GetRandomHuman;
            else
                func = player.svPlayer.svManager.GetRandomAIPlayer;


            for (int i = 10; i > 0; i--)
            {
                ShPlayer player = func();
                if (player && player != this.player && ValidTarget(player))
                {
                    targetPlayer = player;
                    break;
                }
            }

            if (targetPlayer == null)
                return;

            FoundTarget();
        }

        public override void RemoveJobServer()
        {
            ResetTarget();
        }
    }
}
