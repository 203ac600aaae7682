/*
 * Serializable pair of an item name and a count of that item.
 */
using System;
using LanvaTor.Utility;

namespace LanvaTor.Required
{
    [Serializable]
    public struct InventoryStruct
    {
        public string itemName;
        public int count;
    }
}
