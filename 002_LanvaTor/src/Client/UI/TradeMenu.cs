/*
 * Client side of a trade. FillMainItems lists both players' table items and shows both
 * confirmation states; the own items can be taken back only until this player confirms. The other
 * methods only send requests, and the server checks, clamps and answers them. GiveAmount and
 * TakeAmount send an item index and an amount with a direction, and the server caps the amount at
 * what is actually there.
 */
using System.Collections.Generic;
using LanvaTor.Entities;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
    /// <summary>
    /// A trade with another player: the own items give to the table, the main list shows what
    /// each side offers. Both sides confirm, then either finalizes.
    /// </summary>
    public class TradeMenu : InventoryMenu
    {
        [SerializeField] private Text myStateText;
        [SerializeField] private Text otherStateText;

        protected override void FillMainItems(ShItem item)
        {
            // The cast relies on the server having set otherEntity to the trade partner when the
            // trade started.
            var other = (ShPlayer)myPlayer.otherEntity;

            // What this player offers can be taken back until it confirmed.
            foreach (KeyValuePair<int, InventoryItem> invItem in myPlayer.tradeItems)
            {
                // A null item lists every entry; otherwise only the entry with that item's index
                // is listed.
                if (item == null || invItem.Key == item.index)
                    CreateButton(new ItemInfo(manager, contentPanel, invItem.Value, false, invItem.Value.item.GetSortableName(), myPlayer.lockedTrade ? ButtonType.Disabled : ButtonType.Others));
            }

            // The partner's offer is always shown disabled, so it cannot be taken from here.
            foreach (KeyValuePair<int, InventoryItem> invItem in other.tradeItems)
            {
                if (item == null || invItem.Key == item.index)
                    CreateButton(new ItemInfo(manager, contentPanel, invItem.Value, false, invItem.Value.item.GetSortableName(), ButtonType.Disabled));
            }

            myStateText.text = myPlayer.lockedTrade ? "Confirmed" : "Offering";
            otherStateText.text = other.username + (other.lockedTrade ? ": Confirmed" : ": Offering");
        }

        public override void GiveAmount(int index, int amount)
        {
            // MeToTrade moves items from the own inventory onto the table; the server limits the
            // amount to what is held.
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.TransferTrade, DeltaInv.MeToTrade, index, amount);
        }

        public override void TakeAmount(int index, int amount)
        {
            // TradeToMe takes items back from the own table side only, never from the partner's
            // side.
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.TransferTrade, DeltaInv.TradeToMe, index, amount);
        }

        public void Confirm()
        {
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.ConfirmTrade);
        }

        public void FinalizeTrade()
        {
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.FinalizeTrade);
        }
    }
}
