/*
 * Party id, an inline 128-character string, plus its size pair.
 */
namespace Discord
{
	using System.Runtime.InteropServices;

	public struct ActivityParty
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string Id;
		public PartySize Size;
	}
}
