// Stands in for ENet-CSharp (ENet.Library, Host, Peer, Packet, Event, PacketFlags, PeerState, Address);
// the game's src/ENet/enet.cs keeps the rest of it. Packets really travel over UDP, handed to LiteNetLib:
// ENet's flags become LiteNetLib delivery methods, its channels LiteNetLib channels, a LiteNetLib
// disconnect carries ENet's uint data, and LiteNetLib's timeouts come back as EventType.Timeout.
using LiteNetLib;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ENet
{
    public delegate void NoMemoryCallback();

    [Flags]
    public enum PacketFlags
    {
        None = 0,
        Reliable = 1 << 0,
        Unsequenced = 1 << 1,
        NoAllocate = 1 << 2,
        UnreliableFragmented = 1 << 3
    }

    public enum PeerState
    {
        Uninitialized = -1,
        Disconnected = 0,
        Connecting = 1,
        Connected = 5,
        Disconnecting = 7
    }

    public static class Library
    {
        public const uint maxPeers = 0xFFF;

        /// <summary>
        /// LiteNetLib needs no global set-up, so this always succeeds.
        /// </summary>
        public static bool Initialize()
        {
            return true;
        }
    }

    public struct Address
    {
        // null is ENet's "any host"
        internal IPAddress ip;

        public ushort Port { get; set; }

        public bool SetHost(string hostName)
        {
            if (hostName == null)
                throw new ArgumentNullException(nameof(hostName));

            if (IPAddress.TryParse(hostName, out var parsed))
            {
                ip = parsed;
                return true;
            }

            try
            {
                // IPv4 first, as the ENet build the game shipped with resolves it
                var found = Dns.GetHostAddresses(hostName);
                ip = Array.Find(found, a => a.AddressFamily == AddressFamily.InterNetwork) ?? (found.Length > 0 ? found[0] : null);
                return ip != null;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }

    public struct Event
    {
        internal Event(EventType type, Peer peer, uint data, Packet packet)
        {
            Type = type;
            Peer = peer;
            Data = data;
            Packet = packet;
        }

        public EventType Type { get; }
        public Peer Peer { get; }
        public uint Data { get; }
        public Packet Packet { get; }
    }

    public struct Packet : IDisposable
    {
        // a copy of the bytes: ENet copies the caller's buffer at Create, and the game reuses its buffer
        internal byte[] data;
        internal PacketFlags flags;

        internal Packet(byte[] data)
        {
            this.data = data;
            flags = PacketFlags.None;
        }

        public int Length
        {
            get
            {
                CheckCreated();
                return data.Length;
            }
        }

        public void Create(byte[] data, int length, PacketFlags flags)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            if (length < 0 || length > data.Length)
                throw new ArgumentOutOfRangeException(nameof(length));

            this.data = data.AsSpan(0, length).ToArray();
            this.flags = flags;
        }

        public void CopyTo(byte[] destination)
        {
            if (destination == null)
                throw new ArgumentNullException(nameof(destination));
            CheckCreated();
            Buffer.BlockCopy(data, 0, destination, 0, data.Length);
        }

        public void Dispose()
        {
            data = null;
        }

        internal void CheckCreated()
        {
            if (data == null)
                throw new InvalidOperationException("Packet not created");
        }
    }

    public struct Peer : IEquatable<Peer>
    {
        readonly NetPeer peer;

        internal Peer(NetPeer peer)
        {
            this.peer = peer;
        }

        /// <summary>
        /// LiteNetLib's peer id: fixed for the connection, reused after it ends, like ENet's slot index.
        /// </summary>
        public uint ID => peer == null ? 0 : (uint)peer.Id;

        public string IP
        {
            get
            {
                CheckCreated();
                var address = peer.Address;
                return (address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address).ToString();
            }
        }

        public PeerState State
        {
            get
            {
                if (peer == null)
                    return PeerState.Uninitialized;

                switch (peer.ConnectionState)
                {
                    case ConnectionState.Outgoing:
                        return PeerState.Connecting;
                    case ConnectionState.Connected:
                    case ConnectionState.EndPointChange:
                        return PeerState.Connected;
                    case ConnectionState.ShutdownRequested:
                        return PeerState.Disconnecting;
                    default:
                        return PeerState.Disconnected;
                }
            }
        }

        public bool Send(byte channelID, ref Packet packet)
        {
            CheckCreated();
            packet.CheckCreated();

            if (peer.ConnectionState != ConnectionState.Connected || channelID >= ((NetManager)peer.NetManager).ChannelsCount)
                return false;

            DeliveryMethod method;
            if ((packet.flags & PacketFlags.Reliable) != 0)
                method = DeliveryMethod.ReliableOrdered;
            // LiteNetLib cannot fragment unreliable packets
            else if ((packet.flags & PacketFlags.UnreliableFragmented) != 0)
                method = DeliveryMethod.ReliableUnordered;
            else if ((packet.flags & PacketFlags.Unsequenced) != 0)
                method = DeliveryMethod.Unreliable;
            else
                method = DeliveryMethod.Sequenced;

            // ENet sends an unreliable packet larger than the MTU as reliable fragments
            if ((method == DeliveryMethod.Unreliable || method == DeliveryMethod.Sequenced) && packet.data.Length > peer.GetMaxSinglePacketSize(method))
                method = DeliveryMethod.ReliableOrdered;

            peer.Send(packet.data, channelID, method);
            return true;
        }

        /// <summary>
        /// A silent peer is given up after timeoutMinimum, as ENet does on a fast link (LiteNetLib keeps
        /// answering in the background, so a busy frame loop does not need the maximum). LiteNetLib keeps one
        /// timeout per host: the last value set counts for all its peers.
        /// </summary>
        public void Timeout(uint timeoutLimit, uint timeoutMinimum, uint timeoutMaximum)
        {
            CheckCreated();
            peer.NetManager.DisconnectTimeout = (int)timeoutMinimum;
        }

        public void Disconnect(uint data)
        {
            CheckCreated();
            peer.Disconnect(BitConverter.GetBytes(data));
        }

        internal void CheckCreated()
        {
            if (peer == null)
                throw new InvalidOperationException("Peer not created");
        }

        public bool Equals(Peer other) => ReferenceEquals(peer, other.peer);
        public override bool Equals(object obj) => obj is Peer other && Equals(other);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(peer);
        public static bool operator ==(Peer a, Peer b) => a.Equals(b);
        public static bool operator !=(Peer a, Peer b) => !a.Equals(b);
    }

    public class Host : IDisposable
    {
        NetManager manager;
        // filled by LiteNetLib's listener on its own threads (UnsyncedEvents): a connect is accepted on the
        // receive thread, so the peer is known before its first packet is read, as in ENet
        readonly ConcurrentQueue<Event> events = new ConcurrentQueue<Event>();

        public bool IsSet => manager != null;

        public uint PeersCount
        {
            get
            {
                CheckCreated();
                return (uint)manager.ConnectedPeersCount;
            }
        }

        /// <summary>
        /// A host made without an address only connects out; one with an address also accepts up to
        /// peerLimit peers. Its channel limit is ENet's default, the most channels: LiteNetLib's 64.
        /// </summary>
        public void Create(Address? address, int peerLimit)
        {
            if (manager != null)
                throw new InvalidOperationException("Host already created");
            if (peerLimit < 0 || peerLimit > Library.maxPeers)
                throw new ArgumentOutOfRangeException(nameof(peerLimit));

            var listener = new EventBasedNetListener();
            var netManager = new NetManager(listener)
            {
                ChannelsCount = 64,
                UnsyncedEvents = true
            };

            listener.ConnectionRequestEvent += request =>
            {
                if (address == null || netManager.ConnectedPeersCount >= peerLimit)
                    request.Reject();
                else
                    request.Accept();
            };
            listener.PeerConnectedEvent += peer => events.Enqueue(new Event(EventType.Connect, new Peer(peer), 0, default));
            listener.PeerDisconnectedEvent += (peer, info) =>
            {
                uint data = info.AdditionalData != null && info.AdditionalData.AvailableBytes >= 4 ? info.AdditionalData.GetUInt() : 0;
                // a connect that was never answered is a timeout too
                var type = info.Reason == DisconnectReason.Timeout || info.Reason == DisconnectReason.ConnectionFailed ? EventType.Timeout : EventType.Disconnect;
                events.Enqueue(new Event(type, new Peer(peer), data, default));
            };
            listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
            {
                var bytes = reader.GetRemainingBytes();
                reader.Recycle();
                events.Enqueue(new Event(EventType.Receive, new Peer(peer), 0, new Packet(bytes)));
            };

            var ip = address?.ip;
            int port = address?.Port ?? 0;
            bool started;
            if (ip == null)
                started = netManager.Start(IPAddress.Any, IPAddress.IPv6Any, port);
            else if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                started = netManager.Start(IPAddress.Any, ip, port);
            else
            {
                netManager.IPv6Enabled = false;
                started = netManager.Start(ip, IPAddress.IPv6Any, port);
            }

            if (!started)
                throw new InvalidOperationException("Host creation call failed");

            manager = netManager;
        }

        public Peer Connect(Address address)
        {
            CheckCreated();

            // ENet's "any host" reaches this machine
            var peer = manager.Connect(new IPEndPoint(address.ip ?? IPAddress.Loopback, address.Port), string.Empty);
            if (peer == null)
                throw new InvalidOperationException("Host connect call failed");

            return new Peer(peer);
        }

        /// <summary>
        /// Returns 1 with the next event, or 0 when none came within timeout milliseconds.
        /// </summary>
        public int Service(int timeout, out Event @event)
        {
            if (timeout < 0)
                throw new ArgumentOutOfRangeException(nameof(timeout));
            CheckCreated();

            long end = Environment.TickCount64 + timeout;
            while (!events.TryDequeue(out @event))
            {
                if (Environment.TickCount64 >= end)
                    return 0;
                Thread.Sleep(1);
            }
            return 1;
        }

        public void Flush()
        {
            CheckCreated();
            manager.TriggerUpdate();
        }

        public void Dispose()
        {
            if (manager != null)
            {
                manager.Stop();
                manager = null;
            }
            events.Clear();
        }

        internal void CheckCreated()
        {
            if (manager == null)
                throw new InvalidOperationException("Host not created");
        }
    }
}
