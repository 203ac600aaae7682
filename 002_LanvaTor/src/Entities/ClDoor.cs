/*
 * Client-side door that offers an enter action and asks the server to perform it, tagged with the
 * door's entity ID.
 */
using LanvaTor.Managers;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ClDoor : ClScalable
    {
        public override void RefreshActions()
        {
            actions.Add(new Utility.Action(ClManager.doorButtons.enter,
                EnterDoorTest,
                EnterDoorAction));

            base.RefreshActions();
        }

        /// <summary>
        /// True only when the local player has no current mount.
        /// </summary>
        protected virtual bool EnterDoorTest()
        {
            return !clManager.myPlayer.curMount;
        }

        protected void EnterDoorAction()
        {
            clManager.SendToServer(Channel.Reliable, (byte) ReceiveOpcodes.EnterDoor, entity.ID);
        }
    }
}
