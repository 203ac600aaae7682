/*
 * Int codes for hit effects: blood 0, sparks 1, blocked 2.
 */
namespace LanvaTor.Utility
{
    public static class HitEffectIndex
    {
        public const int Blood = 0;
        public const int Sparks = 1;
        public const int Blocked = 2;
    }
}
