/*
 * Shows the items in the local player's tradeItems as disabled, read-only buttons, and empties
 * that collection when the menu closes.
 */
using System.Collections.Generic;
using LanvaTor.Entities;
using LanvaTor.Utility;

namespace LanvaTor.Client.UI
{
    public class SearchedMenu : InventoryMenu
    {
        protected override void FillMainItems(ShItem item)
        {
            foreach (KeyValuePair<int, InventoryItem> invItem in myPlayer.tradeItems)
            {
                // A null item lists every entry; otherwise only the entry whose key equals that
                // item's index is shown.
                if (item == null || invItem.Key == item.index)
                    CreateButton(new ItemInfo(manager, contentPanel, invItem.Value, false, invItem.Value.item.GetSortableName(), ButtonType.Disabled));
            }
        }

        public override void DestroyMenu()
        {
            base.DestroyMenu();
            // Runs after the base teardown, so a reopened menu shows nothing until tradeItems is
            // filled again.
            myPlayer.tradeItems.Clear();
        }
    }
}
