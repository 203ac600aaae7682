/*
 * Entitlement kinds, numbered from Purchase at 1 through PremiumPurchase at 7.
 */
namespace Discord 
{
	public enum EntitlementType
	{
		Purchase = 1,
		PremiumSubscription,
		DeveloperGift,
		TestModePurchase,
		FreePurchase,
		UserGift,
		PremiumPurchase,
	}
}
