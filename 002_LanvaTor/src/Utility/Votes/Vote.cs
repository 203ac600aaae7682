using LanvaTor.Client.UI;
using LanvaTor.Managers;

namespace LanvaTor.Utility.Votes
{
    /// <summary>
    /// A 10 second vote that SvManager.StartVote runs. This base votes on a mission (type 0, the
    /// target is a mission index); VoteKick (type 1) on a player. Clients show votePanelPrefab.
    /// </summary>
    public class Vote
    {
        public ShManager manager;
        public int index;
        public VotePanel votePanelPrefab;
        public int targetID;

        public Vote(ShManager manager, int index, VotePanel votePanelPrefab)
        {
            this.manager = manager;
            this.index = index;
            this.votePanelPrefab = votePanelPrefab;
        }

        /// <summary>
        /// Whether the vote may start on this target.
        /// </summary>
        public virtual bool CheckVote(int ID)
        {
            targetID = ID;
            return manager.svManager.curMission == null && ID >= 0 && ID < manager.missions.Length;
        }

        /// <summary>
        /// More yes than no starts the mission, unless another one began meanwhile.
        /// </summary>
        public virtual void EndVote()
        {
            if (manager.svManager.curMission == null && manager.svManager.votedYes.Count > manager.svManager.votedNo.Count)
            {
                manager.svManager.SetMission(targetID);
            }
        }
    }
}
