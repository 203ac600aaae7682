/*
 * Holds a test callback that returns bool and an action callback, both of the MyCallBackInt
 * family, plus a float duration; the constructor stores all three without checks.
 */
using LanvaTor.Utility.Callbacks;

namespace LanvaTor.Utility
{
    public sealed class ProgressAction
    {
        public MyCallBackIntReturnBool testMethod;
        public MyCallBackInt actionMethod;
        public float duration;

        public ProgressAction(MyCallBackIntReturnBool testMethod, MyCallBackInt actionMethod, float duration)
        {
            this.testMethod = testMethod;
            this.actionMethod = actionMethod;
            this.duration = duration;
        }
    }
}
