/*
 * Premium tiers: None is 0, then Tier1 and Tier2.
 */
namespace Discord
{
	public enum PremiumType
	{
		None = 0,
		Tier1 = 1,
		Tier2 = 2,
	}
}
