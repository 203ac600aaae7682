/*
 * Witness byte codes: Unknown 0, Killed 1, Known 2.
 */
namespace LanvaTor.Utility
{
	public static class WitnessType
	{
		public const byte Unknown = 0;
		public const byte Killed = 1;
		public const byte Known = 2;
	}
}
