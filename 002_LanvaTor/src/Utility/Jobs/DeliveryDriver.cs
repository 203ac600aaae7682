namespace LanvaTor.Utility.Jobs
{
    /// <summary>
    /// Delivers to a player drawn at random; the delivery is paid by SvPlayer.SvDeliverItem, which
    /// resets the target so the next one is drawn.
    /// </summary>
    public class DeliveryDriver : RandomTargetJob
    {
        public override void ServerCoroutine()
        {
            if (!targetPlayer)
            {
                SetTargetPlayer();
            }
        }

        public override void ResetTarget()
        {
            targetPlayer = null;
        }

        protected override void FoundTarget()
        {
            player.svPlayer.SendGameMessage("Deliver to " + targetPlayer.username);
        }
    }
}
