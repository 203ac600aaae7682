/*
 * Serializable item entry with a chance and a minimum and maximum count.
 */
using System;

namespace LanvaTor.Required
{
    [Serializable]
    public struct ItemOption
    {
        public string itemName;
        public float chance;
        public int minCount;
        public int maxCount;
    }
}
