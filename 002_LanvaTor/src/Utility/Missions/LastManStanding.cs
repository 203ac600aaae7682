/*
 * Elimination mission base. SendCount records the count and pushes it to every participant. Each
 * tick, UpdateMission removes dead players, sends each of them a count of 0, and resends the live
 * count only when it has changed. When one or no players remain, the first remaining player, if
 * any, is announced as winner and given 3000 money, and the mission ends by clearing curMission.
 */
using LanvaTor.Managers;
using LanvaTor.Required;
using LanvaTor.Utility.Networking;
using System;
using System.Collections.Generic;

namespace LanvaTor.Utility.Missions
{
    public class LastManStanding : Mission
    {
        /// <summary>
        /// The count last sent, compared each tick so unchanged counts are not resent.
        /// </summary>
        private int lastCount;
        /// <summary>
        /// Recreated on each update and kept as a field so subclasses can act on the players
        /// removed in that update.
        /// </summary>
        protected List<Entities.ShPlayer> removePlayers;

        protected void SendCount(int count)
        {
            lastCount = count;
            foreach (Entities.ShPlayer player in manager.svManager.missionPlayers)
            {
                player.svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.MissionCount, count);
            }
        }

        public LastManStanding(ShManager manager, byte index, string name) : base(manager, index, name) { }

        public override void EnterMission()
        {
            SendCount(manager.svManager.missionPlayers.Count);
        }

        public override void UpdateMission()
        {
            removePlayers = new List<Entities.ShPlayer>();
            foreach (Entities.ShPlayer player in manager.svManager.missionPlayers)
            {
                if (player.IsDead())
                {
                    removePlayers.Add(player);
                }
            }
            // Removal happens in a second loop, after the enumeration of missionPlayers has
            // finished.
            foreach (Entities.ShPlayer player in removePlayers)
            {
                player.svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.MissionCount, 0);
                manager.svManager.missionPlayers.Remove(player);
            }
            if (manager.svManager.missionPlayers.Count != lastCount)
            {
                // Reached from two players down to one, or straight to zero if the last players
                // die together, in which case no one is rewarded.
                if (manager.svManager.missionPlayers.Count <= 1)
                {
                    foreach (Entities.ShPlayer player in manager.svManager.missionPlayers)
                    {
                        player.svEntity.Send(SvSendType.All, Channel.Unsequenced, (byte)SendOpcodes.LocalChatMessage, player.username + " has won " + name);
                        player.TransferMoney(DeltaInv.AddToMe, 3000, true);
                        break;
                    }
                    manager.svManager.curMission = null;
                    return;
                }
                SendCount(manager.svManager.missionPlayers.Count);
            }
        }
        public override void ExitMission()
        {
            // Sends 0 to the players still listed before the base class clears the list.
            SendCount(0);
            base.ExitMission();
        }
    }
}
