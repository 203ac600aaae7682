/*
 * SKU record: id, type, a 256-character inline name and a price.
 */
namespace Discord
{
	using System.Runtime.InteropServices;

	public struct Sku
	{
		public long Id;
		public SkuType Type;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string Name;
		public SkuPrice Price;
	}
}
