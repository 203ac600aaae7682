/*
 * Holds the name of the native Discord Game SDK library.
 */
namespace Discord
{
	internal static class Constants
	{
		public const string DllName = "discord_game_sdk";
	}
}
