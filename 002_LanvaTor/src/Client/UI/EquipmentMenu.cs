using System;
using System.Collections.Generic;
using LanvaTor.Entities;
using LanvaTor.Utility;

namespace LanvaTor.Client.UI
{
    public class EquipmentMenu : InventoryMenu
    {
        /// <summary>
        /// The carried items that are bound (hands are never carried) or worn, as Equipped; a null
        /// item lists them all, otherwise only the entry keyed by item.index.
        /// </summary>
        protected override void FillMainItems(ShItem item)
        {
            foreach (KeyValuePair<int, InventoryItem> invItem in myPlayer.myItems)
            {
                if ((item == null || invItem.Key == item.index) && (Array.Exists(myPlayer.clPlayer.equipable, x => x.index == invItem.Key) || Array.Exists(myPlayer.curWearables, x => x && x.index == invItem.Key)))
                    CreateButton(new ItemInfo(manager, contentPanel, invItem.Value, false, invItem.Value.item.GetSortableName(), ButtonType.Equipped));
            }
        }
    }
}
