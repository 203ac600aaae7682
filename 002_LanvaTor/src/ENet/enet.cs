/*
 * Interop types for the native ENet library: allocator callback hooks, a raw address, and an event
 * record whose peer and packet stay native pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace ENet {
    public delegate void FreeCallback(IntPtr memory);
    public delegate IntPtr AllocCallback(IntPtr size);

    internal struct ENetCallbacks {
        public AllocCallback malloc;
        public FreeCallback free;
        public NoMemoryCallback noMemory;
    }

    internal struct ENetAddress {
        /// <summary>
        /// The address is a fixed 16-byte array, wide enough to hold an IPv6 address.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] ip;
        public ushort port;
    }

    internal struct ENetEvent {
        public EventType type;
        public IntPtr peer;
        public byte channelID;
        public uint data;
        public IntPtr packet;
    };

	public enum EventType {
		None = 0,
		Connect = 1,
		Disconnect = 2,
		Receive = 3,
		Timeout = 4
	};
}
