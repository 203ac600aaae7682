/*
 * Mission vote panel labelled with the name of the manager's mission at index.
 */
using LanvaTor.Managers;

namespace LanvaTor.Client.UI
{
    public class VoteMissionPanel : VotePanel
    {
        public override void Initialize(ShManager manager, int index)
        {
            base.Initialize(manager, index);
            voteText.text = manager.missions[index].name;
        }
    }
}
