/*
 * Vehicle race over the waypoint graph. EnterMission disqualifies anyone not driving a wheeled
 * vehicle and lines the racers up along edges from the waypoint nearest the first racer. It then
 * builds 25 checkpoints by random walks and gives each racer a private marker. UpdateMission
 * advances a racer within 15 units of their marker, announces finishing positions, and ends the
 * race on the time limit or when one or no racers remain. Each generated leg extends the time
 * limit, and ExitMission destroys the markers and resets all state.
 */
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Prefabs;
using LanvaTor.Required;
using LanvaTor.Utility.Networking;
using ENet;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanvaTor.Utility.Missions
{
    public class Race : Mission
    {
        /// <summary>
        /// Spacing in units between lined-up racers on a start edge, and also the divisor that
        /// turns leg length into seconds of allowed time.
        /// </summary>
        private const float positionGap = 10;
        /// <summary>
        /// Desired minimum straight-line distance between consecutive checkpoints, which the search
        /// gives up on after five steps.
        /// </summary>
        private const float minDistance = 52;
        /// <summary>
        /// Squared radius for DistanceSqr, so a racer counts as reaching a checkpoint within 15
        /// units.
        /// </summary>
        private const float checkPointRange = 15 * 15;
        /// <summary>
        /// Checkpoints per race; index 24 is the finish and gets the red marker.
        /// </summary>
        private const int checkpointCount = 25;

        /// <summary>
        /// Racers who have reached the finish, added to every later rank so newer finishers are
        /// placed behind them.
        /// </summary>
        private int finishedPlayers;

        /// <summary>
        /// Time.time deadline, set to the race start and then pushed back by each generated leg.
        /// </summary>
        private float endTime;

        private Waypoint startWaypoint;
        private Waypoint nextWaypoint;
        private List<Waypoint> checkpointWaypoints;
        /// <summary>
        /// Per racer, the index of the checkpoint they are heading to, from 0 to 24.
        /// </summary>
        private Dictionary<ShPlayer, int> checkpointIndex;
        /// <summary>
        /// Per racer, their current marker, which is subscribed to that racer only.
        /// </summary>
        private Dictionary<ShPlayer, ShEntity> checkpointMarkers;

        /// <summary>
        /// Walks random neighbours, each step from the last waypoint reached, until one lies at
        /// least minDistance from the parameter startWaypoint or five steps are used, so the result
        /// can still be closer. As a side effect it adds distance / 10 seconds to endTime, so a
        /// 60-unit leg adds 6 seconds.
        /// </summary>
        private Waypoint GetNextValidWaypoint(Waypoint startWaypoint)
        {
            Waypoint nextWaypoint = startWaypoint;
            int tryCount = 5;
            float distance;
            do
            {
                nextWaypoint = nextWaypoint.GetRandomNeighbor();
                distance = startWaypoint.Distance(nextWaypoint);
                --tryCount;
            } while (distance < minDistance && tryCount > 0);
            endTime += distance / positionGap;
            return nextWaypoint;
        }

        public Race(ShManager manager, byte index, string name) : base(manager, index, name) { }

        /// <summary>
        /// Places vehicles every 10 units along the edge from startWaypoint to a random neighbour,
        /// then moves on to the next edge, and each blocked spot costs one of 50 tries. Returns
        /// true once every racer is placed, or false after announcing failure and clearing
        /// curMission. It moves startWaypoint and leaves nextWaypoint at the end of the last edge
        /// used, which becomes checkpoint 0.
        /// </summary>
        private bool SpawnRacers()
        {
            int tryCount = 50;
            IEnumerator<ShPlayer> playerE = manager.svManager.missionPlayers.GetEnumerator();
            // Starts on the first racer; EnterMission only calls this with at least two racers
            // listed.
            playerE.MoveNext();
            while (true)
            {
                nextWaypoint = startWaypoint.GetRandomNeighbor();

                Vector3 delta = startWaypoint.Delta(nextWaypoint);
                float distance = delta.magnitude;
                Ray ray = new Ray(startWaypoint.Position(), delta);

                // An edge 25 units long offers spots at 0, 10 and 20 along it.
                for (float distanceIndex = 0; distanceIndex < distance; distanceIndex += positionGap)
                {
                    Vector3 position = ray.GetPoint(distanceIndex);
                    Quaternion rotation = Quaternion.LookRotation(ray.direction);
                    ShMountable vehicle = playerE.Current.curMount;
                    if (vehicle.CanSpawn(position, rotation))
                    {
                        vehicle.svMountable.SvSetParent(startWaypoint.Transform().parent);
                        vehicle.svMountable.SvRelocate(position, rotation);
                        // Advances to the next racer only after a successful placement, so a
                        // blocked spot makes the same racer try the next one.
                        if (!playerE.MoveNext())
                        {
                            return true;
                        }
                    }
                    else
                    {
                        --tryCount;
                        if (tryCount <= 0)
                        {
                            manager.svManager.SendToAll(PacketFlags.Unsequenced, (byte)SendOpcodes.LocalChatMessage, "Cannot spawn all racers");
                            manager.svManager.curMission = null;
                            return false;
                        }
                    }
                }
                startWaypoint = nextWaypoint;
            }
        }

        public override void EnterMission()
        {
            checkpointWaypoints = new List<Waypoint>();
            checkpointIndex = new Dictionary<ShPlayer, int>();
            checkpointMarkers = new Dictionary<ShPlayer, ShEntity>();

            // Racers are collected first and removed in a second loop, after the enumeration of
            // missionPlayers has finished.
            List<ShPlayer> removePlayers = new List<ShPlayer>();
            foreach (ShPlayer player in manager.svManager.missionPlayers)
            {
                if (!player.IsDriving() || !(player.curMount is ShWheeled))
                {
                    removePlayers.Add(player);
                }
            }
            foreach (ShPlayer player in removePlayers)
            {
                manager.svManager.missionPlayers.Remove(player);
                player.svPlayer.Send(SvSendType.Self, Channel.Unsequenced, (byte)SendOpcodes.LocalChatMessage, "You're disqualified for an invalid vehicle");
            }

            // A race needs at least two valid racers; with one or none it is cancelled.
            if (manager.svManager.missionPlayers.Count <= 1)
            {
                manager.svManager.SendToAll(PacketFlags.Unsequenced, (byte)SendOpcodes.LocalChatMessage, "No valid participants, race cancelled");
                manager.svManager.curMission = null;
                return;
            }

            IEnumerator<ShPlayer> playerE = manager.svManager.missionPlayers.GetEnumerator();
            playerE.MoveNext();
            ShPlayer playerA = playerE.Current;
            if (playerA)
            {
                // The whole layout starts from the waypoint closest to the first listed racer.
                startWaypoint = playerA.svPlayer.GetClosestWaypoint();
                if (!startWaypoint)
                {
                    manager.svManager.SendToAll(PacketFlags.Unsequenced, (byte)SendOpcodes.LocalChatMessage, "No valid waypoints for race entry");
                    manager.svManager.curMission = null;
                    return;
                }

                if (SpawnRacers())
                {
                    // The time limit starts now; each GetNextValidWaypoint call below adds that
                    // leg's time, but the leg to checkpoint 0 adds none.
                    endTime = Time.time;
                    // Checkpoint 0 is where SpawnRacers stopped, and the next 24 each come from a
                    // random walk starting at the previous checkpoint.
                    checkpointWaypoints.Add(nextWaypoint);

                    for (int currentIndex = 1; currentIndex < checkpointCount; currentIndex++)
                    {
                        nextWaypoint = GetNextValidWaypoint(nextWaypoint);
                        checkpointWaypoints.Add(nextWaypoint);
                    }

                    foreach (ShPlayer player in manager.svManager.missionPlayers)
                    {
                        // Each first marker faces from checkpoint 0 toward checkpoint 1.
                        checkpointMarkers[player] = manager.svManager.AddNewEntity(manager.svManager.greenCheckpointPrefab,
                            MonoBehaviourSingleton<SceneManager>.Instance.places[PlaceIndex.SpawnPeninsula], checkpointWaypoints[0].Position(),
                            Quaternion.LookRotation(checkpointWaypoints[0].Delta(checkpointWaypoints[1])), new IDCollection<ShPlayer> { player });
                        checkpointIndex[player] = 0;
                    }
                    return;
                }
            }
            manager.svManager.curMission = null;
        }
        /// <summary>
        /// Rank is 1, plus listed racers past this racer's checkpoint, plus racers already
        /// finished. For example, one finisher and one racer ahead give position 3. Racers on the
        /// same checkpoint share a position.
        /// </summary>
        private int GetPlayerPosition(ShPlayer player)
        {
            int currentIndex = checkpointIndex[player];
            int position = 1;
            foreach (ShPlayer p in manager.svManager.missionPlayers)
            {
                if (p && checkpointIndex[p] > currentIndex)
                {
                    ++position;
                }
            }
            return position + finishedPlayers;
        }
        public override void UpdateMission()
        {
            // The deadline is checked before any checkpoint progress, and expiry ends the race
            // without naming a winner.
            if (Time.time > endTime)
            {
                manager.svManager.SendToAll(PacketFlags.Unsequenced, (byte)SendOpcodes.LocalChatMessage, "Race time limit reached");
                manager.svManager.curMission = null;
                return;
            }
            List<ShPlayer> wonPlayers = new List<ShPlayer>();
            foreach (ShPlayer player in manager.svManager.missionPlayers)
            {
                if (player && player.DistanceSqr(checkpointMarkers[player]) < checkPointRange)
                {
                    checkpointMarkers[player].Destroy();
                    // A racer already heading to checkpoint 24 has just reached the finish.
                    if (checkpointIndex[player] >= checkpointCount - 1)
                    {
                        // The first finisher gets the win message and 3000 money, while later
                        // finishers only hear their position.
                        if (finishedPlayers == 0)
                        {
                            PlayerWon(player);
                        }
                        else
                        {
                            manager.svManager.SendToAll(PacketFlags.Unsequenced, (byte)SendOpcodes.LocalChatMessage, player.username + " came in position " + GetPlayerPosition(player));
                        }
                        ++finishedPlayers;
                        // Finishers are listed here and removed after the loop, since the loop is
                        // still enumerating missionPlayers.
                        wonPlayers.Add(player);
                    }
                    else
                    {
                        ++checkpointIndex[player];
                        ShEntity checkpoint;
                        Quaternion rotation;
                        // The finish has no following waypoint, so the red marker faces along the
                        // incoming leg instead of the outgoing one.
                        if (checkpointIndex[player] >= checkpointCount - 1)
                        {
                            checkpoint = manager.svManager.redCheckpointPrefab;
                            rotation = Quaternion.LookRotation(checkpointWaypoints[checkpointIndex[player] - 1].Delta(checkpointWaypoints[checkpointIndex[player]]));
                        }
                        else
                        {
                            checkpoint = manager.svManager.greenCheckpointPrefab;
                            rotation = Quaternion.LookRotation(checkpointWaypoints[checkpointIndex[player]].Delta(checkpointWaypoints[checkpointIndex[player] + 1]));
                        }
                        checkpointMarkers[player] = manager.svManager.AddNewEntity(checkpoint, MonoBehaviourSingleton<SceneManager>.Instance.places[PlaceIndex.SpawnPeninsula],
                            checkpointWaypoints[checkpointIndex[player]].Position(), rotation, new IDCollection<ShPlayer>() { player });
                        // After the first marker is reached the index becomes 1, so the message
                        // reads Checkpoint 1/25.
                        player.svEntity.Send(SvSendType.Self, PacketFlags.Unsequenced, (byte)SendOpcodes.LocalChatMessage, "Checkpoint " + checkpointIndex[player] + "/" + checkpointCount + " You're in position " + GetPlayerPosition(player));
                    }
                }
            }
            foreach (ShPlayer player in wonPlayers)
            {
                manager.svManager.missionPlayers.Remove(player);
            }
            // Ends once one or no racers remain in the list.
            if (manager.svManager.missionPlayers.Count <= 1)
            {
                manager.svManager.SendToAll(PacketFlags.Unsequenced, (byte)SendOpcodes.LocalChatMessage, "Race finished!");
                // If nobody has crossed the finish, the single remaining racer is declared winner.
                if (manager.svManager.missionPlayers.Count == 1 && finishedPlayers == 0)
                {
                    IEnumerator<ShPlayer> playerE = manager.svManager.missionPlayers.GetEnumerator();
                    if (playerE.MoveNext())
                    {
                        ShPlayer playerA = playerE.Current;
                        if (playerA)
                        {
                            PlayerWon(playerA);
                        }
                    }
                }
                manager.svManager.curMission = null;
            }
        }
        private void PlayerWon(ShPlayer winner)
        {
            manager.svManager.SendToAll(PacketFlags.Unsequenced, (byte)SendOpcodes.LocalChatMessage, winner.username + " has won the Race!");
            winner.TransferMoney(DeltaInv.AddToMe, 3000, true);
        }
        public override void ExitMission()
        {
            // Markers that test false are skipped, and the remaining ones are destroyed in a
            // second loop after enumerating the dictionary.
            List<ShEntity> removeEntities = new List<ShEntity>();
            foreach (ShEntity entity in checkpointMarkers.Values)
            {
                if (entity)
                {
                    removeEntities.Add(entity);
                }
            }
            foreach (ShEntity entity in removeEntities)
            {
                entity.Destroy();
            }
            // Resets race state so the same instance can run again; EnterMission recreates the
            // collections.
            finishedPlayers = 0;
            endTime = 0;
            checkpointWaypoints = null;
            checkpointIndex = null;
            checkpointMarkers = null;
            startWaypoint = null;
            nextWaypoint = null;
            base.ExitMission();
        }
    }
}
