/*
 * Serializable wrapper that holds an array of inventory items.
 */
using LanvaTor.Entities;
using System;

namespace LanvaTor.Utility
{
    [Serializable]
    public struct RankItems
    {
        public InventoryItem[] items;
    }
}
