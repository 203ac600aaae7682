/*
 * Relationship kinds, numbered from None at 0 through Implicit at 5.
 */
namespace Discord
{
	public enum RelationshipType
	{
		None = 0,
		Friend,
		Blocked,
		PendingIncoming,
		PendingOutgoing,
		Implicit,
	}
}
