/*
 * Byte codes for effects: Intoxicated is 0 and Flashed is 1.
 */
namespace LanvaTor.Utility
{
    public static class EffectIndex
    {
        public const byte Intoxicated = 0;
        public const byte Flashed = 1;
    }
}
