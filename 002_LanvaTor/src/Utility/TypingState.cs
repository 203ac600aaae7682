/*
 * Typing states None, Local, Global and Other, numbered 0 to 3.
 */
namespace LanvaTor.Utility
{
    public enum TypingState
    {
        None,
        Local,
        Global,
        Other
    }
}
