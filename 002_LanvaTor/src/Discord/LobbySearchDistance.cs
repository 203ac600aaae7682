/*
 * Lobby search range codes, from Local at 0 to Global at 3.
 */
namespace Discord
{
	public enum LobbySearchDistance
	{
		Local = 0,
		Default = 1,
		Extended = 2,
		Global = 3,
	}
}
