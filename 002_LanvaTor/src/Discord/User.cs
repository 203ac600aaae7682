/*
 * User record for interop: id, then inline name, discriminator and avatar buffers of 256, 8 and
 * 128 characters, and a bot flag.
 */
namespace Discord
{
	using System.Runtime.InteropServices;

	public struct User
	{
		public long Id;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string Username;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=8)]
		public string Discriminator;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string Avatar;
		public bool Bot;
	}
}
