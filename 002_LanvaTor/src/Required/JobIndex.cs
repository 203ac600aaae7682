/*
 * Names the jobs. Invalid is set to -1, so Citizen starts at 0 and SpecOps ends at 12.
 */
namespace LanvaTor.Required
{
    public enum JobIndex
    {
        Invalid = -1,
        Citizen,
        Criminal,
        Prisoner,
        Police,
        Paramedic,
        Firefighter,
        GangsterRed,
        GangsterGreen,
        GangsterBlue,
        Mayor,
        DeliveryDriver,
        TaxiDriver,
        SpecOps
    }
}
