/*
 * Relationship kind together with the other user and their presence.
 */
namespace Discord
{
	public struct Relationship
	{
		public RelationshipType Type;
		public User User;
		public Presence Presence;
	}
}
