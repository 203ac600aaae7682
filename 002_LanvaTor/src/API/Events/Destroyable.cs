/*
 * Names the events a destroyable object can raise: damage and death, after Invalid and None.
 */
namespace LanvaTor.API.Events
{
    public enum Destroyable
    {
        Invalid,
        None,
        OnDamage,
        OnDeath
    }
}
