/*
 * Translation sets and buttons for requests. ClRequestButton offers accept and deny, and each
 * sends its opcode over the reliable channel with the requesting player's ID taken from
 * RequestInfo. ClRequestItemButton offers one request action, which calls RequestAdd on the item
 * taken from RequestItemInfo.
 */
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using Action = LanvaTor.Utility.Action;

namespace LanvaTor.Client.Buttons
{
    public class RequestButtonButtons : ActionableButtons
    {
        public Translation accept;
        public Translation deny;
    }

    public class RequestItemButtonButtons : ActionableButtons
    {
        public Translation request;
    }

    /// <summary>
    /// A request to the mayor; the answer goes to the server with the requester's ID.
    /// </summary>
    public class ClRequestButton : ClButton
    {
        public override void RefreshActions()
        {
            actions.Add(new Action(ClManager.requestButtonButtons.accept, null, AcceptAction));
            actions.Add(new Action(ClManager.requestButtonButtons.deny, null, DenyAction));
        }

        /// <summary>
        /// Both handlers cast buttonInfo to RequestInfo, so this button only works with that info
        /// type. They differ only in the opcode they send.
        /// </summary>
        protected void AcceptAction() { buttonInfo.manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.AcceptRequest, ((RequestInfo)buttonInfo).player.ID); }
        protected void DenyAction() { buttonInfo.manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.DenyRequest, ((RequestInfo)buttonInfo).player.ID); }
    }

    /// <summary>
    /// An item that can be requested from the mayor.
    /// </summary>
    public class ClRequestItemButton : ClButton
    {
        public override void RefreshActions()
        {
            actions.Add(new Action(ClManager.requestItemButtonButtons.request, null, RequestAction));
        }

        /// <summary>
        /// Casts buttonInfo to RequestItemInfo and calls RequestAdd on its item.
        /// </summary>
        protected void RequestAction()
        {
            ((RequestItemInfo)buttonInfo).requestItem.RequestAdd();
        }
    }
}
