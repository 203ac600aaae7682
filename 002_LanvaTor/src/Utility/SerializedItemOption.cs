/*
 * Serializable item option entry: option index, chance value, and a minimum and maximum count.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using System;

namespace LanvaTor.Utility
{
    [Serializable]
    public struct SerializedItemOption
    {
        public int optionIndex;
        public float chance;

        public int minCount;
        public int maxCount;
    }
}
