/*
 * Price as an unsigned amount plus a 16-character inline currency code.
 */
namespace Discord
{
	using System.Runtime.InteropServices;

	public struct SkuPrice
	{
		public uint Amount;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
		public string Currency;
	}
}
