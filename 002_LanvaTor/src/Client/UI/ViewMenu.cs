/*
 * Shows another entity's items and lets the player move items either way with reliable
 * TransferView requests. Each item is listed as ButtonType.Others with false as the fourth
 * argument.
 */
using System.Collections.Generic;
using LanvaTor.Entities;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Client.UI
{
    public class ViewMenu : InventoryMenu
    {
        protected override void FillMainItems(ShItem item)
        {
            foreach (KeyValuePair<int, InventoryItem> invItem in myPlayer.otherEntity.myItems)
            {
                if (item == null || invItem.Key == item.index)
                    CreateButton(new ItemInfo(manager, contentPanel, invItem.Value, false, invItem.Value.item.GetSortableName(), ButtonType.Others));
            }
        }

        /// <summary>
        /// Giving uses MeToOther and taking uses OtherToMe. Both only send the item index and
        /// amount, leaving local inventories untouched.
        /// </summary>
        public override void GiveAmount(int index, int amount)
        {
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.TransferView, DeltaInv.MeToOther, index, amount);
        }

        public override void TakeAmount(int index, int amount)
        {
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.TransferView, DeltaInv.OtherToMe, index, amount);
        }
    }
}
