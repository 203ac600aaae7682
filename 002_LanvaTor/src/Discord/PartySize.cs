/*
 * Current and maximum party size as signed 32-bit counts.
 */
namespace Discord
{
	public struct PartySize
	{
		public int CurrentSize;
		public int MaxSize;
	}
}
