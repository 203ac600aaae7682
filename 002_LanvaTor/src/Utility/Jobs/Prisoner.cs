using LanvaTor.Required;
using LanvaTor.Utility.AI;

namespace LanvaTor.Utility.Jobs
{
    public class Prisoner : Job
    {
        public override void ResetJobAI()
        {
            // Always returns to Waypoint, ignoring the stop flag.
            player.svPlayer.SetState(StateIndex.Waypoint);
        }
    }
}
