/*
 * Online status codes, from Offline at 0 through DoNotDisturb at 3.
 */
namespace Discord
{
	public enum Status
	{
		Offline,
		Online,
		Idle,
		DoNotDisturb,
	}
}
