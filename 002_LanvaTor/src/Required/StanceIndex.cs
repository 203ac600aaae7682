/*
 * Names body stances, from standing and sitting to knocked down and dead; Stand is 0.
 */
namespace LanvaTor.Required
{
    public enum StanceIndex
    {
        Stand,
        Crouch,
        SitMovable,
        SitFixed,
        SitMotorcycle,
        SitKart,
        Parachute,
        Gunner,
        Sleep,
        KnockedDown,
        Recovering,
        KnockedOut,
        Dead,
    }
}
