/*
 * Byte codes for progress kinds: Process, Bomb, Repair and Lockpick, 0 to 3.
 */
namespace LanvaTor.Utility
{
	public static class ProgressIndex
	{
		public const byte Process = 0;
		public const byte Bomb = 1;
		public const byte Repair = 2;
		public const byte Lockpick = 3;
	}
}
