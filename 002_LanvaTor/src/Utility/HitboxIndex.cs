/*
 * Int codes for hitboxes: body 0 and head 1.
 */
namespace LanvaTor.Utility
{
    public static class HitboxIndex
    {
        public const int Body = 0;
        public const int Head = 1;
    }
}
