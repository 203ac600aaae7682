/*
 * Whether a lobby search compares values as strings (1) or numbers (2).
 */
namespace Discord
{
    public enum LobbySearchCast
    {
        String = 0x1,
        Number = 0x2,
    }
}
