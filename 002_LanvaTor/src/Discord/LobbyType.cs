/*
 * Lobby visibility codes: Private is 1, Public 2; no member uses 0.
 */
namespace Discord
{
	public enum LobbyType
	{
		Private = 1,
		Public,
	}
}
