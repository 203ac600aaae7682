/*
 * Voice input mode plus its shortcut, inlined as a 256-character buffer.
 */
namespace Discord
{
	using System.Runtime.InteropServices;

	public struct InputMode
	{
		public InputModeType Type;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string Shortcut;
	}
}
