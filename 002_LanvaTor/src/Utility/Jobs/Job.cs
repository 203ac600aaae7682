/*
 * Base role attached to a player. Initialize binds the player, its JobInfo settings and its
 * JobIndex, and must run before any other member, since they all read player or info. Subclasses
 * override the virtual hooks for per-tick server logic, client-side role setup and AI resets. The
 * defaults do nothing, show the role name and description, or pick the Stop or Waypoint state.
 */
using LanvaTor.Entities;
using LanvaTor.Required;
using LanvaTor.Utility.AI;
using UnityEngine;

namespace LanvaTor.Utility.Jobs
{
    public class Job
    {
        protected ShPlayer player;

        public JobInfo info;
        public JobIndex jobIndex;
        public void Initialize(ShPlayer player, JobInfo info, JobIndex jobIndex)
        {
            this.player = player;
            this.info = info;
            this.jobIndex = jobIndex;
        }

        public virtual void ServerCoroutine() { }

        public virtual void SetJobClient()
        {
            player.manager.clManager.ShowGameMessage("New Role: " + info.jobName);
            player.manager.clManager.ShowGameMessage(info.jobDescription);
        }
        public virtual void SetJobServer() { }

        public virtual void RemoveJobServer() { }

        public virtual float GetSpawnRate()
        {
            return info.spawnRate;
        }

        public virtual void ResetJobAI()
        {
            if (player.svPlayer.stop)
            {
                player.svPlayer.SetState(StateIndex.Stop);
            }
            else
            {
                player.svPlayer.SetState(StateIndex.Waypoint);
            }
        }

        /// <summary>
        /// Only a victim with zero wanted level counts as murdered; killing a wanted victim adds no
        /// crime here.
        /// </summary>
        public virtual void OnKillPlayer(ShPlayer victim)
        {
            if (victim.wantedLevel == 0)
            {
                player.svPlayer.SvAddCrime(CrimeIndex.Murder, victim);
                victim.svPlayer.SendMurderedMessage(player);
            }
        }

        protected bool SetSpawnTarget()
        {
            ShPlayer spawner = player.svPlayer.spawner;
            // 51200 is a squared distance, about 226 units. The spawner must be outdoors and at or
            // above this job's attackLevel, and the chance to attack equals its wantedNormalized,
            // so a spawner at 0.5 is picked half the time.
            if (spawner && spawner.IsOutside() && spawner.wantedLevel >= info.attackLevel && Random.value < spawner.wantedNormalized && player.DistanceSqr(spawner) < 51200f)
            {
                player.svPlayer.targetEntity = spawner;
                if (player.svPlayer.SetState(StateIndex.Attack))
                {
                    return true;
                }
            }
            // Also returns false when the switch to Attack fails, even though targetEntity has
            // already been set.
            return false;
        }
    }
}
