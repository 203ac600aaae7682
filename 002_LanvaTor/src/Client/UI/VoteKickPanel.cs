/*
 * Kick vote panel that, after the base setup, labels the vote with the username of the player
 * whose ID is index.
 */
using LanvaTor.Entities;
using LanvaTor.Collections;
using LanvaTor.Managers;

namespace LanvaTor.Client.UI
{
    public class VoteKickPanel : VotePanel
    {
        public override void Initialize(ShManager manager, int index)
        {
            base.Initialize(manager, index);
            voteText.text = "Kick " + EntityCollections.FindByID<ShPlayer>(index).username;
        }
    }
}
