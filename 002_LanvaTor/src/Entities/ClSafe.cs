/*
 * Client-side safe that offers a rob action and whose view check always fails.
 */
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ClSafe : ClEntity
    {
        public override void RefreshActions()
        {
            // Added before base.RefreshActions, so rob is listed ahead of anything the base adds.
            actions.Add(new Action(ClManager.safeButtons.rob,
                null,
                RobAction));

            base.RefreshActions();
        }

        /// <summary>
        /// Always false, so the base view check never passes for a safe.
        /// </summary>
        protected override bool ViewTest()
        {
            return false;
        }

        protected void RobAction()
        {
            // Robbing is a Rob request; the server decides what happens.
            clManager.SendToServer(Channel.Reliable, (byte) ReceiveOpcodes.Rob, entity.ID);
        }
    }
}
