using ENet;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Tests
{
    /// <summary>
    /// A second player on a bare ENet peer, for what the game's client cannot send: the in-process client is one per
    /// process.
    /// </summary>
    public sealed class RawPlayer
    {
        private readonly ENet.Host host = new ENet.Host();
        private readonly Peer peer;
        public ENet.EventType last;
        public uint data;

        public RawPlayer(int port)
        {
            Library.Initialize();
            host.Create(null, 1);
            var address = new Address { Port = (ushort)port };
            address.SetHost("127.0.0.1");
            peer = host.Connect(address);
        }

        public bool Service(ENet.EventType type)
        {
            while (host.Service(0, out ENet.Event e) > 0)
            {
                if (e.Type == ENet.EventType.Receive) e.Packet.Dispose();
                else { last = e.Type; data = e.Data; }
            }
            return last == type;
        }

        public void Send(ReceiveOpcodes opcode, params object[] args)
        {
            Buffers.writer.SeekZero();
            Buffers.writer.Write((byte)opcode);
            Buffers.WriteObject(args);
            var packet = default(ENet.Packet);
            packet.Create(Buffers.writeBuffer, Buffers.writer.Position(), PacketFlags.Reliable);
            peer.Send(0, ref packet);
        }
    }
}
