/*
 * Job group ids: Citizen 0, Criminal 1, LawEnforcement 2.
 */
namespace LanvaTor.Utility.Jobs
{
	public enum GroupIndex
	{
		Citizen,
		Criminal,
		LawEnforcement
	}
}
