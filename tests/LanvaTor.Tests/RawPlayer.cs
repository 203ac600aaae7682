using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ENet;
using LanvaTor.Entities;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Tests
{
    /// <summary>
    /// A second player on a bare ENet peer, for what the game's client cannot send: the in-process client is one per
    /// process. It keeps what the server sends it.
    /// </summary>
    public sealed class RawPlayer
    {
        private readonly ENet.Host host = new ENet.Host();
        private readonly Peer peer;
        private readonly List<byte[]> received = new List<byte[]>();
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
                if (e.Type == ENet.EventType.Receive)
                {
                    var bytes = new byte[e.Packet.Length];
                    e.Packet.CopyTo(bytes);
                    received.Add(bytes);
                    e.Packet.Dispose();
                }
                else { last = e.Type; data = e.Data; }
            }
            return last == type;
        }

        /// <summary>The packets of that opcode received so far, each read past its opcode with the game's reader.</summary>
        public IEnumerable<MyReader> Received(SendOpcodes opcode)
        {
            Service(last);
            foreach (var bytes in received.Where(x => x[0] == (byte)opcode).ToArray())
            {
                var reader = new MyReader(new MemoryStream(bytes), Encoding.UTF8, false);
                reader.ReadByte();
                yield return reader;
            }
        }

        /// <summary>Registers a new character as the game's client does and reports it loaded; the client's view of it.</summary>
        public ShPlayer Join(GameClient client, string username)
        {
            if (!client.RunUntil(() => Service(ENet.EventType.Connect), 10)) return null;
            Send(ReceiveOpcodes.Login, client.manager.Version, "OFF", new byte[0]);
            Send(ReceiveOpcodes.RegisterPlayer, (byte)0, username, new byte[0], (byte)0, new byte[0], false);
            ShPlayer seen = null;
            client.RunUntil(() =>
            {
                Service(last);
                return seen = Collections.EntityCollections.Players.FirstOrDefault(x => x.username == username);
            }, 20);
            Send(ReceiveOpcodes.Loaded);
            return seen;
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
