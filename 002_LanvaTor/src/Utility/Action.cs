/*
 * Pairs a Translation label with two callbacks, a test that returns bool and an action to run; the
 * constructor stores all three as given, with no null checks.
 */
using LanvaTor.Utility.Callbacks;

namespace LanvaTor.Utility
{
    public sealed class Action
    {
        public Translation translation;
        public MyCallbackReturnBool testMethod;
        public MyCallback actionMethod;

        public Action(Translation translation, MyCallbackReturnBool testMethod, MyCallback actionMethod)
        {
            this.translation = translation;
            this.testMethod = testMethod;
            this.actionMethod = actionMethod;
        }
    }
}
