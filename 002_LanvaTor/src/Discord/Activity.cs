/*
 * Presence activity passed to native code by value, nesting the timestamp, asset, party and secret
 * structs; each of its three strings is an inline 128-character buffer.
 */
namespace Discord
{
	using System.Runtime.InteropServices;

	public struct Activity
	{
		public ActivityType Type;
		public long ApplicationId;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string Name;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string State;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string Details;
		public ActivityTimestamps Timestamps;
		public ActivityAssets Assets;
		public ActivityParty Party;
		public ActivitySecrets Secrets;
		public bool Instance;
	}
}
