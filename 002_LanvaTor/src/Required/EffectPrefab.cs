/*
 * Names the effect prefabs. None is value 0, which is the default of an unset field.
 */
namespace LanvaTor.Required
{
    public enum EffectPrefab
    {
        None,
        Blocked,
        Blood,
        BoomBig,
        BoomSmall,
        Debris,
        FireEffect,
        Flash,
        LightParticle,
        SmokeEffect,
        Sparks,
        TireGrass,
        TireSmoke,
        Trail
    }
}
