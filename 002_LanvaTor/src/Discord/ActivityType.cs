/*
 * Activity kinds numbered from 0: Playing, Streaming, Listening, Watching.
 */
namespace Discord
{
	public enum ActivityType
	{
		Playing,
		Streaming,
		Listening,
		Watching,
	}
}
