/*
 * Job ids, from Citizen at 0 to SpecOps at 8.
 */
namespace LanvaTor.Utility.Jobs
{
    public enum RandomIndex
    {
        Citizen,
        Criminal,
        Police,
        Paramedic,
        Firefighter,
		GangsterRed,
		GangsterGreen,
		GangsterBlue,
		SpecOps
    }
}
