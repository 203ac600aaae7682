/*
 * Names the general API events: two kinds of API readiness and console input.
 */
namespace LanvaTor.API.Events
{
    public enum General
    {
        Invalid,
        None,
        OnAPIReadySingle,
        OnAPIReady,
        OnConsoleInput
    }
}
