/*
 * Names the grips and hand poses, with None as the default value 0.
 */
namespace LanvaTor.Required
{
    public enum Grip
    {
        None,
        Surrender,
        Restrained,
        Pistol,
        Rifle,
        Shotgun,
        TwoHand,
        Phone
    }
}
