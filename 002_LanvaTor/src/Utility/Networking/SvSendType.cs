/*
 * Recipient scopes for a server send, from Self to AllOthers.
 */
namespace LanvaTor.Utility.Networking
{
	public enum SvSendType
	{
		Self,
		Local,
		LocalOthers,
		All,
		AllOthers
	}
}
