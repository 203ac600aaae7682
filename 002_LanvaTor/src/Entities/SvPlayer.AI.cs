using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Prefabs;
using LanvaTor.Required;
using LanvaTor.Utility;
using LanvaTor.Utility.AI;

namespace LanvaTor.Entities
{
    /// <summary>
    /// The NPC side of a player: its AI states, the waypoint and navmesh paths they follow, the
    /// targets the jobs look for, and the random spawns a human brings to life around itself.
    /// </summary>
    public partial class SvPlayer
    {
        const float searchRange = 60f;
        const float useRange = 3f;
        const float spawnMin = 40f;
        const float spawnMax = 120f;
        const int localSpawnLimit = 6;

        // AI
        [NonSerialized] public State currentState;
        [NonSerialized] public ShEntity targetEntity;
        [NonSerialized] public ShPlayer spawner;
        [NonSerialized] public bool onWaypoints;
        /// <summary>
        /// Set while a timed state interrupts another: the interrupted state keeps its waypoint
        /// progress for when it comes back.
        /// </summary>
        [NonSerialized] public bool preFrame;
        [NonSerialized] public Waypoint nextWaypoint;
        [NonSerialized] public Waypoint nextNextWaypoint;
        [NonSerialized] public NavMeshPath navPath;
        [NonSerialized] public Vector3[] corners = new Vector3[32];
        [NonSerialized] public int cornerIndex;

        /// <summary>
        /// Set in the map builder: the NPC holds its place instead of walking the waypoints.
        /// </summary>
        public bool stop;

        private readonly Dictionary<int, State> states = new Dictionary<int, State>();
        private bool stateSet;
        private Waypoint prevWaypoint;

        private void InitializeStates()
        {
            if (states.Count > 0) return;

            AddState(StateIndex.Null, new State());
            AddState(StateIndex.Unstuck, new UnstuckState());
            AddState(StateIndex.PullOver, new PullOverState());
            AddState(StateIndex.Freeze, new FreezeState());
            AddState(StateIndex.Flee, new FleeState());
            AddState(StateIndex.Restrained, new RestrainedState());
            AddState(StateIndex.Waypoint, new WaypointState());
            AddState(StateIndex.Stop, new StopState());
            AddState(StateIndex.Drive, new WaypointState());
            AddState(StateIndex.Wait, new State());
            AddState(StateIndex.Attack, new UseState(null));
            AddState(StateIndex.ChaseAttack, new ChaseState(StateIndex.Attack));
            AddState(StateIndex.Rob, new UseState(RobTarget));
            AddState(StateIndex.ChaseRob, new ChaseState(StateIndex.Rob));
            AddState(StateIndex.Free, new UseState(FreeTarget));
            AddState(StateIndex.ChaseFree, new ChaseState(StateIndex.Free));
            AddState(StateIndex.Revive, new UseState(null));
            AddState(StateIndex.ChaseRevive, new ChaseState(StateIndex.Revive));
            AddState(StateIndex.Extinguish, new UseState(null));
            AddState(StateIndex.ChaseExtinguish, new ChaseState(StateIndex.Extinguish));
        }

        private void AddState(int index, State state)
        {
            state.Initialize(player, index);
            states[index] = state;
        }

        /// <summary>
        /// Humans have no AI. A waypoint state needs waypoints of the controlled mount's type in
        /// this place; a timed state keeps the state it interrupts for its return.
        /// </summary>
        public bool SetState(int index)
        {
            if (player.isHuman || !states.TryGetValue(index, out State state))
                return false;

            if (state is WaypointState && !GetClosestWaypoint())
                return false;

            if (!state.EnterTest())
                return false;

            preFrame = state is TimedState;
            currentState?.ExitState();
            currentState = state;
            stateSet = true;
            state.EnterState();
            return true;
        }

        /// <summary>
        /// Back to what the job does by default; Stop when that fails, e.g. no waypoints here.
        /// </summary>
        public void ResetAI()
        {
            if (player.isHuman) return;

            targetEntity = null;
            player.ZeroInputs();

            stateSet = false;
            player.job?.ResetJobAI();
            if (!stateSet)
                SetState(StateIndex.Stop);
        }

        private IEnumerator AILoop()
        {
            // States steer ten times a second; the job's own check and the record run once a second.
            WaitForSeconds delay = new WaitForSeconds(0.1f);
            int tick = 0;
            while (true)
            {
                yield return delay;
                if (!ShManager.gameStarted || player.job == null || player.IsDead())
                    continue;

                if (++tick % 10 == 0)
                {
                    player.job.ServerCoroutine();
                    UpdateOffenses();
                }

                if (!player.isHuman && currentState != null)
                    currentState.UpdateState();
            }
        }

        #region Looking and paths
        /// <summary>
        /// Turns the body to the direction on the ground and aims the head along it.
        /// </summary>
        public void LookAt(Vector3 direction)
        {
            Vector3 flat = new Vector3(direction.x, 0f, direction.z);
            if (flat.sqrMagnitude > 0.0001f)
                player.SetRotation(Quaternion.LookRotation(flat));
            if (direction.sqrMagnitude > 0.0001f)
                player.GetRotationT().rotation = Quaternion.LookRotation(direction);
        }

        public void LookAt(Quaternion rotation)
        {
            LookAt(rotation * Vector3.forward);
        }

        /// <summary>
        /// On foot the mount is the player itself: face the next point and walk on.
        /// </summary>
        protected override void MoveTo(Vector3 next, Vector3 nextNext)
        {
            base.MoveTo(next, nextNext);
            player.TrySetInput(1f, 0f, 0f);
        }

        /// <summary>
        /// A navmesh path from the controlled mount to the destination; its first corner is the
        /// start, so following begins at the second.
        /// </summary>
        public bool GetPath(Vector3 destination)
        {
            if (navPath == null)
                navPath = new NavMeshPath();

            ShMountable mount = player.ActiveControlled() ?? player;
            cornerIndex = 1;
            return NavMesh.CalculatePath(mount.GetPosition(), destination, mount.svMountable.GetNavMask, navPath);
        }

        /// <summary>
        /// Heads for the closest waypoint: by navmesh when a path exists, else straight onto the
        /// waypoints.
        /// </summary>
        public void GetPathToWaypoints()
        {
            Waypoint closest = GetClosestWaypoint();
            prevWaypoint = null;
            nextWaypoint = closest;
            nextNextWaypoint = closest ? NextNeighbor(closest, null) : null;

            if (!closest || !GetPath(closest.Position()))
                onWaypoints = true;
        }

        public void GetNextWaypoint()
        {
            prevWaypoint = nextWaypoint;
            nextWaypoint = nextNextWaypoint;
            nextNextWaypoint = NextNeighbor(nextWaypoint, prevWaypoint);
        }

        /// <summary>
        /// A random neighbour that does not lead straight back, unless it is a dead end.
        /// </summary>
        private Waypoint NextNeighbor(Waypoint waypoint, Waypoint from)
        {
            var choices = new List<Waypoint>();
            foreach (Waypoint neighbor in waypoint.neighbors)
            {
                if (neighbor && neighbor != from)
                    choices.Add(neighbor);
            }
            return choices.Count > 0 ? choices.GetRandom() : waypoint.GetRandomNeighbor();
        }

        /// <summary>
        /// The closest waypoint of the controlled mount's type in its place; null when there is
        /// none.
        /// </summary>
        public Waypoint GetClosestWaypoint()
        {
            ShMountable mount = player.ActiveControlled() ?? player;
            Waypoint closest = null;
            float best = float.MaxValue;
            foreach (Waypoint waypoint in mount.svMountable.GetWaypointList())
            {
                float distance = mount.DistanceSqr(waypoint.Position());
                if (distance < best)
                {
                    best = distance;
                    closest = waypoint;
                }
            }
            return closest;
        }

        public bool IsOffOrigin()
        {
            return player.GetParent() != player.originalParent || player.DistanceSqr(player.originalPosition) > 4f;
        }
        #endregion

        #region Targets
        /// <summary>
        /// A target still there, in the same place, not dead and within reach of a chase.
        /// </summary>
        public bool IsTargetValid()
        {
            if (!targetEntity || targetEntity == player || !targetEntity.isActiveAndEnabled)
                return false;

            if (targetEntity.GetParent() != player.GetParent())
                return false;

            if (targetEntity is ShDestroyable destroyable && destroyable.IsDead())
                return false;

            return player.DistanceSqr(targetEntity) < searchRange * searchRange * 4f;
        }

        private bool ChaseTarget(ShEntity target, int chaseIndex, ShEquipable tool)
        {
            if (!target) return false;

            targetEntity = target;
            if (tool && player.HasItem(tool.index))
                SvSetEquipable(tool.index);

            if (SetState(chaseIndex))
                return true;

            targetEntity = null;
            return false;
        }

        private T Closest<T>(Func<T, bool> test) where T : ShEntity
        {
            T closest = null;
            float best = float.MaxValue;
            foreach (T other in GetLocalInRange<T>(searchRange))
            {
                if (!test(other)) continue;
                float distance = player.DistanceSqr(other);
                if (distance < best)
                {
                    best = distance;
                    closest = other;
                }
            }
            return closest;
        }

        /// <summary>
        /// Police: the closest wanted player still free, arrested with the handcuffs.
        /// </summary>
        public void TryFindCriminal()
        {
            ChaseTarget(Closest<ShPlayer>(p => p.wantedLevel > 0 && !p.IsDead() && !p.IsRestrained()), StateIndex.ChaseAttack, player.manager.handcuffs);
        }

        public void TryFindFire()
        {
            ChaseTarget(Closest<ShFire>(f => !f.IsDead()), StateIndex.ChaseExtinguish, player.manager.extinguisher);
        }

        /// <summary>
        /// Citizens free restrained players with no wanted level.
        /// </summary>
        public void TryFindInnocent()
        {
            ChaseTarget(Closest<ShPlayer>(p => p.IsRestrained() && p.wantedLevel == 0 && !p.IsDead()), StateIndex.ChaseFree, null);
        }

        public void TryFindKnockedOut()
        {
            ChaseTarget(Closest<ShPlayer>(p => p.GetStanceIndex() == StanceIndex.KnockedOut), StateIndex.ChaseRevive, player.manager.defibrillator);
        }

        /// <summary>
        /// Criminals rob someone outside law enforcement who carries money.
        /// </summary>
        public void TryFindVictim()
        {
            ChaseTarget(Closest<ShPlayer>(p => !p.IsDead() && !p.IsRestrained() && p.MyMoneyCount() > 0 && p.job.info.groupIndex != Utility.Jobs.GroupIndex.LawEnforcement), StateIndex.ChaseRob, null);
        }

        /// <summary>
        /// A quarter of the victim's money changes hands; the robber runs off.
        /// </summary>
        private bool RobTarget()
        {
            if (targetEntity is ShPlayer victim)
            {
                int amount = Mathf.CeilToInt(victim.MyMoneyCount() * 0.25f);
                if (amount > 0)
                {
                    victim.TransferMoney(DeltaInv.RemoveFromMe, amount, true);
                    player.TransferMoney(DeltaInv.AddToMe, amount, true);
                    victim.svPlayer.SendGameMessage("Robbed of $" + amount);
                    SvAddCrime(CrimeIndex.Robbery, victim);
                }
            }
            targetEntity = null;
            if (!SetState(StateIndex.Flee))
                ResetAI();
            return false;
        }

        private bool FreeTarget()
        {
            if (targetEntity is ShPlayer restrained)
                SvFree(restrained.ID);
            ResetAI();
            return false;
        }
        #endregion

        #region Random spawns
        /// <summary>
        /// Each second a human may wake one pooled random spawn on a waypoint of its place between
        /// 40 and 120 units away, while fewer than six of that kind are already around it.
        /// </summary>
        private IEnumerator SpawnLoop()
        {
            WaitForSeconds delay = new WaitForSeconds(1f);
            while (true)
            {
                yield return delay;
                if (ShManager.gameStarted && !transferringData && !player.IsDead() && sector != null)
                    TrySpawnRandom();
            }
        }

        private void TrySpawnRandom()
        {
            if (svManager.randomInfo == null || svManager.randomInfo.Length == 0)
                return;

            var info = svManager.randomInfo.GetRandom();
            if (info.randomEntities == null || !player.jobs.TryGetValue(info.jobIndex, out var job) || UnityEngine.Random.value > job.GetSpawnRate())
                return;

            int slot = UnityEngine.Random.Range(0, info.randomEntities.Length);
            if (sector.AreaTypeCount((WaypointType)slot) >= localSpawnLimit)
                return;

            ShEntity entity = Inactive(info.randomEntities[slot]);
            if (!entity) return;

            Place place = player.GetPlace();
            var waypoints = place.waypoints[slot];
            if (waypoints.Count == 0) return;

            Waypoint spawnPoint = waypoints.GetRandom();
            float distance = player.DistanceSqr(spawnPoint.Position());
            if (distance < spawnMin * spawnMin || distance > spawnMax * spawnMax)
                return;

            Waypoint next = NextNeighbor(spawnPoint, null);
            Vector3 delta = spawnPoint.Delta(next);
            Quaternion rotation = delta.sqrMagnitude > 0.01f ? Quaternion.LookRotation(delta) : Quaternion.identity;

            if (entity is ShPlayer npc)
            {
                npc.Spawn(spawnPoint.Position(), rotation, place.mTransform);
                npc.svPlayer.SpawnedBy(player);
            }
            else if (entity is ShMountable mount)
            {
                // A random transport needs a random driver from the same pool.
                ShPlayer driver = Inactive(info.randomEntities[0]) as ShPlayer;
                if (!driver) return;
                mount.Spawn(spawnPoint.Position(), rotation, place.mTransform);
                driver.Spawn(spawnPoint.Position(), rotation, place.mTransform);
                driver.svPlayer.SpawnedBy(player);
                driver.svPlayer.SvMount(mount, 0);
                driver.svPlayer.ResetAI();
            }
        }

        private static ShEntity Inactive(IDCollection<ShEntity> pool)
        {
            foreach (ShEntity entity in pool)
            {
                if (!entity.gameObject.activeSelf)
                    return entity;
            }
            return null;
        }

        /// <summary>
        /// A pooled NPC wakes with its spawn job and the items of its rank.
        /// </summary>
        private void SpawnedBy(ShPlayer human)
        {
            spawner = human;
            onWaypoints = false;
            SvSetJob(player.jobs.TryGetValue(player.spawnJobIndex, out var job) ? job : player.job, true, false);
            ResetAI();
        }
        #endregion

        #region States
        /// <summary>
        /// Closes in on the target holding a tool and uses it in reach; with an action, the action
        /// is done in reach instead.
        /// </summary>
        private class UseState : CloseDistanceState
        {
            private readonly Func<bool> action;

            public UseState(Func<bool> action)
            {
                this.action = action;
            }

            public override bool UpdateState()
            {
                if (!base.UpdateState())
                    return false;

                ShEntity target = player.svPlayer.targetEntity;
                player.svPlayer.LookAt(target.GetOrigin() - player.GetOrigin());
                if (player.DistanceSqr(target) < useRange * useRange * 4f)
                {
                    if (action != null)
                        return action();
                    player.Fire();
                }
                return true;
            }
        }

        /// <summary>
        /// Follows a navmesh path to the target, re-planned every 2 s, then hands over to the
        /// state that acts on it.
        /// </summary>
        private class ChaseState : NavmeshState
        {
            private readonly int nextIndex;
            private float repathTime;

            public ChaseState(int nextIndex)
            {
                this.nextIndex = nextIndex;
            }

            public override bool EnterTest()
            {
                return base.EnterTest() && player.svPlayer.IsTargetValid();
            }

            public override void EnterState()
            {
                base.EnterState();
                Repath();
            }

            private void Repath()
            {
                player.svPlayer.GetPath(player.svPlayer.targetEntity.GetPosition());
                repathTime = Time.time + 2f;
            }

            public override bool UpdateState()
            {
                if (!player.svPlayer.IsTargetValid())
                {
                    player.svPlayer.ResetAI();
                    return false;
                }

                if (player.DistanceSqr(player.svPlayer.targetEntity) < useRange * useRange)
                {
                    ReachedTarget();
                    return false;
                }

                if (Time.time > repathTime)
                    Repath();

                return base.UpdateState();
            }

            protected override void ReachedTarget()
            {
                if (!player.svPlayer.SetState(nextIndex))
                    player.svPlayer.ResetAI();
            }
        }
        #endregion
    }
}
