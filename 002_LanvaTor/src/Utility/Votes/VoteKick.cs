/*
 * Runs a kick vote. CheckVote accepts a target only if it is an existing human player and
 * remembers that player, and EndVote kicks them after announcing it to everyone.
 */
using UnityEngine;

using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Client.UI;
using LanvaTor.Utility.Networking;
using LanvaTor.Collections;

namespace LanvaTor.Utility.Votes
{
    public class VoteKick : Vote
    {
        public ShPlayer player;

        public VoteKick(ShManager manager, int index, VotePanel votePanelPrefab) : base(manager, index, votePanelPrefab) { }

        public override bool CheckVote(int ID)
        {
            player = EntityCollections.FindByID<ShPlayer>(ID);
            return player && player.isHuman;
        }

        public override void EndVote()
        {
            // Needs at least four yes votes and more yes than no votes. For example, 4 yes and 3
            // no kicks, while 3 yes and 0 no does not.
            if (player && manager.svManager.votedYes.Count > 3 && manager.svManager.votedYes.Count > manager.svManager.votedNo.Count)
            {
                manager.svManager.SendToAll(Channel.Unsequenced, (byte)SendOpcodes.Notification, player.username + " Votekicked");
                manager.svManager.KickConnection(player.svPlayer.connection);
            }
        }
    }
}
