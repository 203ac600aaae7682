/*
 * Last-man-standing mission held in jails. Entering resets each participant at a random jail
 * before the base sends the starting count. Exiting moves every participant still listed back to a
 * random spawn point before the base clears the list.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Prefabs;
using UnityEngine;

namespace LanvaTor.Utility.Missions
{
    public class PrisonBrawl : LastManStanding
    {
        public PrisonBrawl(ShManager manager, byte index, string name) : base(manager, index, name) { }

        public override void EnterMission()
        {
            foreach (ShPlayer player in manager.svManager.missionPlayers)
            {
                ShJail jail = Util.GetRandom(manager.jails);
                player.svPlayer.SvReset(jail.GetPosition(), jail.GetRotation(), jail.GetPlaceIndex());
            }
            base.EnterMission();
        }

        public override void ExitMission()
        {
            // Only players still in missionPlayers are relocated; players already removed on death
            // are left where they are.
            foreach (ShPlayer player in manager.svManager.missionPlayers)
            {
                Transform spawn = Util.GetRandom(manager.svManager.spawnLocations).transform;
                player.svPlayer.SvReset(spawn.position, spawn.rotation, spawn.parent.GetSiblingIndex());
            }
            base.ExitMission();
        }
    }
}
