/*
 * Kinds of damage source, with Null as the default value 0.
 */
namespace LanvaTor.Required
{
    public enum DamageIndex
    {
        Null,
        Melee,
        Gun,
        Explosion,
        Collision,
        Stun
    }
}
