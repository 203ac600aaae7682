/*
 * Names the coroutine states: broken, running and finished; Broken is 0.
 */
namespace LanvaTor.Utility
{
    public enum CoroutineStatus
    {
        Broken,
        Running,
        Finished
    }
}
