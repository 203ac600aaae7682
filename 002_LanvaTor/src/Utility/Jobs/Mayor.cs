/*
 * Sets the server manager's mayor to the job holder, and clears it when the job is removed.
 */
namespace LanvaTor.Utility.Jobs
{
    public class Mayor : Job
    {
    public override void SetJobServer()
    {
        player.manager.svManager.mayor = player;
    }

    public override void RemoveJobServer()
    {
        player.manager.svManager.mayor = null;
    }
}
}
