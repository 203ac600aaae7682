/*
 * Unity layer numbers; the masks in MaskIndex are 1 shifted left by these, e.g. layer 9 gives 512.
 * The UI, simple and map layers have no mask there.
 */
namespace LanvaTor.Utility
{
    public static class LayerIndex
    {
        public const int defaultLayer = 0;
        public const int junctionLayer = 1;
        public const int firstPersonLayer = 2;
        public const int UILayer = 5;
        public const int onlyRaycastLayer = 8;
        public const int playerLayer = 9;
        public const int physicalLayer = 10;
        public const int simpleLayer = 11;
        public const int mapLayer = 12;
        public const int propLayer = 13; // Prop
        public const int shieldLayer = 14; // Shield
    }
}
