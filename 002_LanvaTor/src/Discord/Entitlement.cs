/*
 * Entitlement record pairing its own id and type with an SKU id.
 */
namespace Discord
{
	public struct Entitlement
	{
		public long Id;
		public EntitlementType Type;
		public long SkuId;
	}
}
