/*
 * Last-man-standing mission played against a death zone. Entering resets each participant at a
 * random spawn point and creates one death zone at a random spot within the scene bounds,
 * subscribed to the mission players. Each update, the base class drops dead players and this class
 * unsubscribes them from the zone. Exiting destroys the zone before the base sends a zero count
 * and clears the players.
 */
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Prefabs;
using UnityEngine;

namespace LanvaTor.Utility.Missions
{
    public class BattleRoyale : LastManStanding
    {
        private ShEntity deathZone;

        public BattleRoyale(ShManager manager, byte index, string name) : base(manager, index, name) { }

        public override void EnterMission()
        {
            foreach (ShPlayer player in manager.svManager.missionPlayers)
            {
                Transform spawn = Util.GetRandom(manager.svManager.spawnLocations).transform;
                player.svPlayer.SvReset(spawn.position, spawn.rotation, spawn.parent.GetSiblingIndex());
            }
            Bounds bounds = MonoBehaviourSingleton<SceneManager>.Instance.bounds;
            // Y is fixed at 0, while X and Z are drawn uniformly within the scene bounds.
            Vector3 position = new Vector3(UnityEngine.Random.Range(bounds.min.x, bounds.max.x), 0, UnityEngine.Random.Range(bounds.min.z, bounds.max.z));
            deathZone = manager.svManager.AddNewEntity(manager.svManager.deathZonePrefab,
                MonoBehaviourSingleton<SceneManager>.Instance.places[PlaceIndex.SpawnPeninsula], position, Quaternion.identity, manager.svManager.missionPlayers);
            base.EnterMission();
        }
        public override void UpdateMission()
        {
            // Must run first, because it rebuilds removePlayers with the players who died this
            // tick.
            base.UpdateMission();
            foreach (ShPlayer player in removePlayers)
            {
                deathZone.svEntity.RemoveSubscribedPlayer(player, true);
            }
        }

        public override void ExitMission()
        {
            deathZone.Destroy();
            deathZone = null;
            base.ExitMission();
        }
    }
}
