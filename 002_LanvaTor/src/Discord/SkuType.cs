/*
 * SKU kinds, numbered from Application at 1 to Bundle at 4.
 */
namespace Discord
{
	public enum SkuType
	{
		Application = 1,
		DLC,
		Consumable,
		Bundle,
	}
}
