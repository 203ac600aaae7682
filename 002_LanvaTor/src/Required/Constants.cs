/*
 * Shared string constants for the grip and start-switch parameter names.
 */
namespace LanvaTor.Required
{
    public static class Constants
    {
        public const string gripParameter = "grip";
        public const string startSwitchParameter = "startSwitch";
    }
}
