/*
 * Light colour codes: Red 0, Yellow 1, Green 2.
 */
namespace LanvaTor.Utility
{
	public static class LightColor
	{
		public const int Red = 0;
		public const int Yellow = 1;
		public const int Green = 2;
	}
}
