/*
 * Single-bit user flags, so Partner is 1 << 1, which is 2.
 */
namespace Discord
{
    public enum UserFlag
    {
        Partner = 1 << 1,
        HypeSquadEvents = 1 << 2,
        HypeSquadHouse1 = 1 << 6,
        HypeSquadHouse2 = 1 << 7,
        HypeSquadHouse3 = 1 << 8,
    }
}
