/*
 * Serializable damage index paired with a fall chance.
 */
using System;
using LanvaTor.Required;

namespace LanvaTor.Utility
{
    [Serializable]
    public struct DamageType
    {
        public DamageIndex index;
        public float fallChance;
    }
}
