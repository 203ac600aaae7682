/*
 * Button data for an inventory entry, holding the item, whether to show its value, an object name
 * and a ButtonType.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using UnityEngine;

namespace LanvaTor.Utility
{
    public class ItemInfo : ButtonInfo
    {
        public InventoryItem invItem;
        public bool showValue;
        public string objectName;
        public ButtonType type;

        public ShPlayer myPlayer;

        public ItemInfo(ShManager manager, RectTransform parent, InventoryItem invItem, bool showValue, string objectName, ButtonType type) : base(manager, parent)
        {
            this.invItem = invItem;
            this.showValue = showValue;
            this.objectName = objectName;
            this.type = type;

            // Copies the local player from manager.clManager during construction, so manager and
            // its clManager must be non-null here; if myPlayer is reassigned there later, this
            // field does not follow.
            myPlayer = manager.clManager.myPlayer;
        }
    }
}
