/*
 * SDK creation flags; NoRequireDiscord is bit 0, Default sets none.
 */
namespace Discord
{
	public enum CreateFlags
	{
		Default = 0,
		NoRequireDiscord = 1 << 0,
	}
}
