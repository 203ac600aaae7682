/*
 * A client-side ATM that offers an "access" action and, when it is chosen, sends an AccessATM
 * request carrying the entity's ID to the server over the reliable channel.
 */
using LanvaTor.Client.Buttons;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Callbacks;
using LanvaTor.Utility.Networking;
namespace LanvaTor.Entities
{
    public class ATMButtons : ActionableButtons
    {
        public Translation access;
    }

    public class ClATM : ClEntity
    {
        public override void RefreshActions()
        {
            // The action is added before base.RefreshActions, so it comes ahead of the general
            // entity actions. It is given a null test delegate.
            actions.Add(new Action(ClManager.atmButtons.access, null, AccessATMAction));

            base.RefreshActions();
        }

        protected void AccessATMAction()
        {
            clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.AccessATM, entity.ID);
        }
    }
}
