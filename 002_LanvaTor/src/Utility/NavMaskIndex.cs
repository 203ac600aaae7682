/*
 * NavMesh area masks; -1 sets every bit, so it matches all areas.
 */
namespace LanvaTor.Utility
{
    public static class NavMaskIndex
    {
        public const int allMask = -1;
        public const int waterMask = 2;
    }
}
