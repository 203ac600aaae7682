/*
 * OAuth2 token with a 128-character inline access token, a 1024-character scope string and an
 * expiry value.
 */
namespace Discord
{
	using System.Runtime.InteropServices;

	public struct OAuth2Token
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string AccessToken;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
		public string Scopes;
		public long Expires;
	}
}
