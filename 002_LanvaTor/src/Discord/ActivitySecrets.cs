/*
 * Match, join and spectate strings for an activity, each inlined as a fixed 128-character buffer
 * for interop.
 */
namespace Discord
{
	using System.Runtime.InteropServices;

	public struct ActivitySecrets
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string Match;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string Join;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string Spectate;
	}
}
