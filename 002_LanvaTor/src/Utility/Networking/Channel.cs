/*
 * Maps channel names to ENet packet flags: Unreliable is no flags, and Fragmented combines
 * Reliable with UnreliableFragmented.
 */
using ENet;

namespace LanvaTor.Utility.Networking
{
    public static class Channel
    {
        public static PacketFlags Reliable => PacketFlags.Reliable;
        public static PacketFlags Unsequenced => PacketFlags.Unsequenced;
        public static PacketFlags Unreliable => PacketFlags.None;
        public static PacketFlags Fragmented => PacketFlags.Reliable | PacketFlags.UnreliableFragmented;
    }
}
