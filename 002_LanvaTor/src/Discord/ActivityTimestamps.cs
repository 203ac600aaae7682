/*
 * Start and end of an activity as raw 64-bit numbers.
 */
namespace Discord
{
	public struct ActivityTimestamps
	{
		public long Start;
		public long End;
	}
}
