/*
 * Byte codes for entity state: unlocked 0, locked 1, for sale 2.
 */
namespace LanvaTor.Utility
{
    public static class EntityState
    {
        public const byte Unlocked = 0;
        public const byte Locked = 1;
        public const byte ForSale = 2;
    }
}
