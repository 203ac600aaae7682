/*
 * Answer codes for a join request: No is 0, then Yes, then Ignore.
 */
namespace Discord
{
	public enum ActivityJoinRequestReply
	{
		No = 0,
		Yes,
		Ignore,
	}
}
