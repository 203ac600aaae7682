/*
 * File entry with a 260-character inline name, a size and a modification value.
 */
namespace Discord
{
	using System.Runtime.InteropServices;

	public struct FileStat
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
		public string Filename;
		public ulong Size;
		public ulong LastModified;
	}
}
