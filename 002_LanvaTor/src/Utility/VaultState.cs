/*
 * Vault state bytes: Open 0, Locked 1, Bombing 2.
 */
namespace LanvaTor.Utility
{
    public static class VaultState
    {
        public const byte Open = 0;
        public const byte Locked = 1;
        public const byte Bombing = 2;
    }
}
