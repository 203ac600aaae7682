/*
 * Defines the server-side AI states of a player, from the base State down to concrete moving,
 * timed and waiting states. Initialize must run first, because every other member uses the stored
 * player. EnterState sets the state's move mode and ExitState always restores Run. UpdateState
 * returns false to end the state, and each override calls the base version first and stops at once
 * if it returned false. Moving states share a stuck check every three seconds: they jump first,
 * then switch to the Unstuck state. Timed states return to whichever state was current when their
 * EnterTest ran, while most other states end through ResetAI.
 */
using UnityEngine;
using LanvaTor.Entities;

namespace LanvaTor.Utility.AI
{
    // controlled by movement
    // if you're a passenger, you follow any mount movements.
    public class State
    {
        protected ShPlayer player;
        /// <summary>
        /// Used as this state's own key: TimedState returns to a state through its index, and
        /// StopState re-enters itself through it.
        /// </summary>
        public int index;

        /// <summary>
        /// CloseDistanceState overrides this with Walk and FleeState with Sprint, but ResetMoveMode
        /// is not virtual, so leaving any state always goes back to Run.
        /// </summary>
        public virtual void SetMoveMode()
        {
            player.svPlayer.SvUpdateMode((int)MoveMode.Run);
        }

        public void ResetMoveMode()
        {
            player.svPlayer.SvUpdateMode((int)MoveMode.Run);
        }

        public void Initialize(ShPlayer player, int index)
        {
            this.player = player;
            this.index = index;
        }

        /// <summary>
        /// Gate checked before entry; CloseDistanceState adds a target check, and TimedState uses
        /// it to record the state to return to.
        /// </summary>
        public virtual bool EnterTest()
        {
            return true;
        }

        public virtual void EnterState()
        {
            SetMoveMode();
        }

        // Return false to exit state
        public virtual bool UpdateState()
        {
            // A passenger faces the mount's rotation; the base always returns true so that
            // overrides go on with their own logic.
            if (player.IsPassenger())
                player.svPlayer.LookAt(player.curMountT.rotation);
            return true;
        }

        public virtual void ExitState()
        {
            ResetMoveMode();
        }
    }

    public abstract class MovingState : State
    {
        /// <summary>
        /// Set after the one jump allowed per stuck episode; a second stuck check with this set
        /// switches to Unstuck instead.
        /// </summary>
        bool jumped;
        Vector3 lastCheckPosition;
        float nextCheckTime;

        /// <summary>
        /// Starts a new 3 second window by taking the current mount position as the reference for
        /// the next stuck check.
        /// </summary>
        void UpdateChecks()
        {
            var m = player.ActiveMount();
            lastCheckPosition = m.GetPosition();
            nextCheckTime = Time.time + 3f;
        }

        public override void EnterState()
        {
            base.EnterState();

            if (!player.ActiveControlled())
                player.svPlayer.SvDismount();

            jumped = false;
            UpdateChecks();
        }

        public override bool UpdateState()
        {
            if (!base.UpdateState())
                return false;

            // With no controlled entity, the player is dismounted and this update skips movement
            // and stuck checks, but the state stays active.
            var m = player.ActiveControlled();
            if (m == null)
            {
                player.svPlayer.SvDismount();
                return true;
            }

            if (Time.time > nextCheckTime)
            {
                // if haven't moved in 3 seconds, set jump
                if (!player.IsDead() && player.input.x > 0.1f && m.DistanceSqr(lastCheckPosition) < 1f)
                {
                    // A jump is tried only on foot; when mounted, or after a jump that didn't
                    // help, the player goes to the Unstuck state and this state ends.
                    if (!jumped && !player.curMount)
                    {
                        player.svPlayer.SvJump();
                        jumped = true;
                    }
                    else
                    {
                        player.svPlayer.SetState(StateIndex.Unstuck);
                        return false;
                    }
                }
                else
                    jumped = false;

                UpdateChecks();
            }
            return true;
        }

        public override void ExitState()
        {
            base.ExitState();
            // Clears whatever inputs the movement loop set so they do not carry into the next
            // state.
            player.ZeroInputs();
        }
    }

    public abstract class CloseDistanceState : MovingState
    {
        public override bool EnterTest()
        {
            return base.EnterTest() && player.svPlayer.IsTargetValid();
        }

        public override void SetMoveMode()
        {
            player.svPlayer.SvUpdateMode((int)MoveMode.Walk);
        }

        public override bool UpdateState()
        {
            if (!base.UpdateState())
                return false;

            if (!player.svPlayer.IsTargetValid())
            {
                player.svPlayer.ResetAI();
                return false;
            }

            if (player.curEquipable is ShHitscan shHitscan)
            {
                // Stands off at min(range, 8) - 2: with range 50 that is 6, so at distance 10 the
                // forward input is (10-6)*0.3 = 1.2, clamped to 1, and at distance 4 it is -0.6,
                // backing away.
                float optimalDistance = Mathf.Min(shHitscan.range, 8f) - 2f;
                player.TrySetInput(Mathf.Clamp((player.Distance(player.svPlayer.targetEntity) - optimalDistance) * 0.3f, -1f, 1f), 0f, player.Perlin(0.5f) - 0.5f);
            }
            else
            {
                // Without a hitscan equipable there is no standoff distance, so the AI is reset.
                player.svPlayer.ResetAI();
                return false;
            }
            return true;
        }
    }

    public class WaypointState : MovingState
    {
        public override void EnterState()
        {
            base.EnterState();
            // A path to the waypoints is requested only when the player is not already on them.
            if (!player.svPlayer.onWaypoints)
                player.svPlayer.GetPathToWaypoints();
        }

        public override bool UpdateState()
        {
            if (!base.UpdateState())
                return false;

            // First follows the nav path; once MoveNavPath reports it is done, the player is
            // marked as on the waypoints and follows the waypoint path from then on.
            if (player.svPlayer.onWaypoints)
                player.ActiveControlled().svMountable.MoveWaypointPath();
            else if (!player.ActiveControlled().svMountable.MoveNavPath())
                player.svPlayer.onWaypoints = true;
            return true; // run forever
        }

        public override void ExitState()
        {
            base.ExitState();

            // When preFrame is set, onWaypoints is kept, so the next entry skips
            // GetPathToWaypoints.
            if (!player.svPlayer.preFrame)
                player.svPlayer.onWaypoints = false;
        }
    }

    public abstract class NavmeshState : MovingState
    {
        protected abstract void ReachedTarget();

        public override bool UpdateState()
        {
            if (!base.UpdateState())
                return false;

            // When the nav path is done, the subclass's ReachedTarget runs and then the state
            // ends.
            if (!player.ActiveControlled().svMountable.MoveNavPath())
            {
                ReachedTarget();
                return false;
            }
            return true;
        }
    }

    public abstract class TimedState : State
    {
        /// <summary>
        /// Taken from currentState during EnterTest, so the return target depends on that test
        /// having run first.
        /// </summary>
        State previousState;

        /// <summary>
        /// Subclasses must set this before calling base.EnterState, because exitTime is computed
        /// from it there.
        /// </summary>
        protected float runTime = 1f;
        float exitTime;

        public override bool EnterTest()
        {
            previousState = player.svPlayer.currentState;
            return true;
        }

        public override void EnterState()
        {
            base.EnterState();
            exitTime = Time.time + runTime;
        }

        public override bool UpdateState()
        {
            if (!base.UpdateState())
                return false;

            if (Time.time > exitTime)
            {
                if (!player.svPlayer.SetState(previousState.index))
                    player.svPlayer.ResetAI(); // should never happen
                return false;
            }
            return true;
        }
    }

    public class UnstuckState : TimedState
    {
        public override void EnterState()
        {
            runTime = 1f;
            // Reverses for one second while steering randomly on the third input, to break free
            // from where the stuck check fired.
            player.TrySetInput(-1f, 0f, UnityEngine.Random.Range(-1f, 1f));
            base.EnterState();
        }

        public override void ExitState()
        {
            base.ExitState();
            player.ZeroInputs();
        }
    }

    public class PullOverState : TimedState
    {
        public override void EnterState()
        {
            runTime = 3f;
            // Moves forward at half input with the third input at -0.5 for three seconds.
            player.TrySetInput(0.5f, 0f, -0.5f);
            base.EnterState();
        }

        public override void ExitState()
        {
            base.ExitState();
            player.ZeroInputs();
        }
    }

    public class FreezeState : State
    {
        float stopFreezeTime;

        public override void EnterState()
        {
            base.EnterState();
            // The freeze lasts at least 8 seconds, and it also continues while any viewer remains.
            stopFreezeTime = Time.time + 8f;
            player.svPlayer.SvDismount();
            // Dismounts the player and equips surrender for the whole freeze.
            player.svPlayer.SvSetEquipable(player.manager.surrender.index);
        }

        public override bool UpdateState()
        {
            if (!base.UpdateState())
                return false;

            if (Time.time > stopFreezeTime && player.viewers.Count == 0)
            {
                player.svPlayer.ResetAI();
                return false;
            }
            return true;
        }
    }

    public class RestrainedState : State
    {
        float stopRestrainTime;

        public override void EnterState()
        {
            base.EnterState();
            // A random hold of 60 to 180 seconds; it ends sooner if the restraint is removed.
            stopRestrainTime = Time.time + UnityEngine.Random.Range(60f, 180f);
        }

        public override bool UpdateState()
        {
            if (!base.UpdateState())
                return false;

            if (!player.IsRestrained())
            {
                player.svPlayer.ResetAI();
                return false;
            }

            if (Time.time >= stopRestrainTime)
            {
                // When the timer ends, hands are equipped before the AI is reset.
                player.svPlayer.SvSetEquipable(player.manager.hands.index);
                player.svPlayer.ResetAI();
                return false;
            }
            return true;
        }
    }

    public class FleeState : WaypointState
    {
        float stopFleeTime;

        public override void EnterState()
        {
            base.EnterState();
            // Flees along the waypoint route at Sprint for 10 seconds, then resets the AI.
            stopFleeTime = Time.time + 10f;
        }

        public override void SetMoveMode()
        {
            player.svPlayer.SvUpdateMode((int)MoveMode.Sprint);
        }

        public override bool UpdateState()
        {
            if (!base.UpdateState())
                return false;

            if (Time.time > stopFleeTime)
            {
                player.svPlayer.ResetAI();
                return false;
            }
            return true;
        }
    }

    public class StopState : MovingState
    {
        bool onOrigin;

        public override void EnterState()
        {
            base.EnterState();

            if (player.svPlayer.IsOffOrigin())
            {
                // With a different parent, the original placement is restored at once, so no path
                // is needed.
                if (player.GetParent() != player.originalParent)
                {
                    player.svPlayer.ResetOriginal();
                    onOrigin = true;
                }
                else
                    onOrigin = !player.svPlayer.GetPath(player.originalPosition);
            }
            else
                onOrigin = true;
        }

        public override bool UpdateState()
        {
            if (!base.UpdateState())
                return false;

            if (onOrigin)
            {
                // If the player drifts off origin, the state re-enters itself to recompute the
                // path.
                if (player.svPlayer.IsOffOrigin())
                {
                    player.svPlayer.SetState(index);
                    return false;
                }

                player.svPlayer.LookAt(player.originalRotation);
            }
            else
            {
                // When the path is done, inputs are zeroed and the player then holds the original
                // rotation.
                if (!player.ActiveControlled().svMountable.MoveNavPath())
                {
                    player.ZeroInputs();
                    onOrigin = true;
                }
            }
            return true;
        }
    }
}
