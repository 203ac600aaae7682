/*
 * Lists the searched entity's items as ButtonType.Others buttons and lets the player take from
 * them by sending a request to the server.
 */
using System.Collections.Generic;
using LanvaTor.Entities;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Client.UI
{
    public class SearchingMenu : InventoryMenu
    {
        protected override void FillMainItems(ShItem item)
        {
            foreach (KeyValuePair<int, InventoryItem> invItem in myPlayer.otherEntity.myItems)
            {
                if (item == null || invItem.Key == item.index)
                    CreateButton(new ItemInfo(manager, contentPanel, invItem.Value, false, invItem.Value.item.GetSortableName(), ButtonType.Others));
            }
        }

        public override void TakeAmount(int index, int amount)
        {
            // Sends a reliable TransferSearch message carrying StealFromOther, the item index and
            // the amount; no inventory is changed locally here.
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.TransferSearch, DeltaInv.StealFromOther, index, amount);
        }
    }
}
