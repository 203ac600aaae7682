/*
 * Abstract mission with an index and a display name. Subclasses implement entry and per-tick
 * update, and the base exit clears the server's participant list. StartVote runs on the client: it
 * asks the server to open a mission vote for this index and closes the current menu.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Prefabs;
using LanvaTor.Required;
using LanvaTor.Utility.Networking;
using LanvaTor.Utility.Votes;
using UnityEngine;

namespace LanvaTor.Utility.Missions
{
    public abstract class Mission
    {
        protected ShManager manager;
        public int index;
        public string name;

        public abstract void EnterMission();
        public abstract void UpdateMission();

        protected Mission(ShManager manager, int index, string name)
        {
            this.index = index;
            this.manager = manager;
            this.name = name;
        }

        public void StartVote()
        {
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.StartVote, VoteIndex.Mission, index);
            manager.clManager.DestroyCurrentMenu();
        }

        public virtual void ExitMission()
        {
            manager.svManager.missionPlayers.Clear();
        }
    }
}
