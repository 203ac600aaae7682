/*
 * Pairs an online status with the current activity, both held by value.
 */
namespace Discord
{
	public struct Presence 
	{
		public Status Status;
		public Activity Activity;
	}
}
