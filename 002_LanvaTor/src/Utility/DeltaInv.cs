/*
 * Byte codes for the directions of inventory changes, plus two lookup tables indexed by those
 * codes.
 */
namespace LanvaTor.Utility
{
    public static class DeltaInv
    {
        public const byte Null = 0;

        public const byte AddToMe = 1;
        public const byte RemoveFromMe = 2;

        public const byte AddToOther = 3;
        public const byte RemoveFromOther = 4;

        public const byte MeToOther = 5;
        public const byte OtherToMe = 6;

        public const byte MeToTrade = 7;
        public const byte TradeToMe = 8;

        public const byte OtherToTrade = 9;
        public const byte TradeToOther = 10;

        public const byte StealFromOther = 11;

        /// <summary>
        /// Maps a code to its counterpart seen from the other party. For example, MeToOther (5)
        /// maps to OtherToMe (6), and StealFromOther (11) maps to MeToTrade (7). Codes with no
        /// counterpart map to Null.
        /// </summary>
        public static byte[] InverseDelta = { Null, Null, Null, Null, Null, OtherToMe, MeToOther, OtherToTrade, TradeToOther, Null, Null, MeToTrade };
        /// <summary>
        /// Maps a code to the add or remove code another party sees; for example, MeToTrade (7)
        /// gives RemoveFromOther (4).
        /// </summary>
        public static byte[] ViewerDelta = { Null, AddToOther, RemoveFromOther, Null, Null, RemoveFromOther, AddToOther, RemoveFromOther, AddToOther, Null, Null, AddToOther };
    }
}
