/*
 * Shop screen listing the other entity's stock, with buying and selling sent to the server as
 * reliable TransferShop requests whose direction is set by DeltaInv.
 */
using System.Collections.Generic;
using LanvaTor.Entities;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Client.UI
{
    public class ShoppingMenu : InventoryMenu
    {
        protected override void FillMainItems(ShItem item)
        {
            foreach (KeyValuePair<int, InventoryItem> invItem in myPlayer.otherEntity.myItems)
            {
                // The money item gets false as the fourth argument and every other item gets true.
                if (item == null || invItem.Key == item.index)
                    CreateButton(new ItemInfo(manager, contentPanel, invItem.Value, invItem.Key != manager.money.index, invItem.Value.item.GetSortableName(), ButtonType.Buyable));
            }
        }

        /// <summary>
        /// Selling requests moving the amount of item index from the player to the shop; nothing
        /// changes locally here.
        /// </summary>
        public override void GiveAmount(int index, int amount)
        {
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.TransferShop, DeltaInv.MeToOther, index, amount);
        }

        /// <summary>
        /// Buying uses OtherToMe, the reverse direction, with the same opcode.
        /// </summary>
        public override void TakeAmount(int index, int amount)
        {
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.TransferShop, DeltaInv.OtherToMe, index, amount);
        }
    }
}
