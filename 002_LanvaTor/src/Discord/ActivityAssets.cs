/*
 * Image keys and hover texts for an activity, each marshalled inline as a fixed 128-character
 * buffer, so longer strings get cut short.
 */
namespace Discord
{
	using System.Runtime.InteropServices;

	public struct ActivityAssets
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string LargeImage;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string LargeText;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string SmallImage;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string SmallText;
	}
}
