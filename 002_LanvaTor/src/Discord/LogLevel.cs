/*
 * Log severity codes, from Error at 1 to Debug at 4.
 */
namespace Discord
{
	public enum LogLevel
	{
		Error = 1,
		Warn,
		Info,
		Debug,
	}
}
