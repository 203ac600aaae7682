/*
 * Pairs an ShItem with a count. Because currentValue is marked NonSerialized, serialization skips
 * it; count and currentValue both default to zero.
 */
using LanvaTor.Entities;

namespace LanvaTor.Utility
{
    [System.Serializable]
    public sealed class InventoryItem
    {
        public ShItem item;
        public int count;
        [System.NonSerialized]
        public int currentValue;

        public InventoryItem(ShItem item, int count = 0, int currentValue = 0)
        {
            this.item = item;
            this.count = count;
            this.currentValue = currentValue;
        }
    }
}
