/*
 * Lobby record: id, type, owner, a 128-character inline secret string, capacity and a lock flag.
 */
namespace Discord
{
	using System.Runtime.InteropServices;

	public struct Lobby
	{
		public long Id;
		public LobbyType Type;
		public long OwnerId;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string Secret;
		public uint Capacity;
		public bool Locked;
	}
}
