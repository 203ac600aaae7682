/*
 * Join or spectate action codes; numbering starts at 1, not 0.
 */
namespace Discord
{
	public enum ActivityActionType
	{
		Join = 1,
		Spectate,
	}
}
