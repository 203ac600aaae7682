/*
 * Unity layer masks, each 1 shifted left by a layer number, e.g. 1 << 13 = 8192 for props, then
 * combined into sets for raycasts.
 */
namespace LanvaTor.Utility
{
	public static class MaskIndex
	{
		public const int defaultMask = 1;
		public const int junctionMask = 2;
		public const int firstPersonMask = 4;
		public const int onlyRaycastMask = 256;
		public const int playerMask = 512;
		public const int physicalMask = 1024;
		public const int propMask = 8192;
		public const int shieldMask = 16384;

		/// <summary>
		/// Covers default, physical and prop layers only, leaving out player and shield.
		/// </summary>
		public const int hardMask = defaultMask | physicalMask | propMask;
		public const int hitscanMask = defaultMask | onlyRaycastMask | playerMask | physicalMask | propMask;
		/// <summary>
		/// Differs from hitscanMask only by adding the first-person and shield layers.
		/// </summary>
		public const int allHitscanMask = defaultMask | firstPersonMask | onlyRaycastMask | playerMask | physicalMask | propMask | shieldMask;
		public const int entityJunctionMask = junctionMask | playerMask | physicalMask;
	}
}
