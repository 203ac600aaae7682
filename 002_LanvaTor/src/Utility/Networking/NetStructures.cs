/*
 * Small network value types. SizedArray pairs a buffer with its used length, and NetState
 * snapshots a physical's position, rotation and stance with a scene timestamp. Packet captures
 * what has been written to the shared write buffer, so the same message can later be sent to
 * individual players.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Required;
using ENet;
using UnityEngine;

namespace LanvaTor.Utility.Networking
{
    public struct SizedArray
    {
        public byte[] array;
        public int size;

        public SizedArray(byte[] array, int size)
        {
            this.array = array;
            this.size = size;
        }
    }

    public struct NetState
    {
        public float timestamp;
        public Vector3 position;
        public Quaternion rotation;
        public StanceIndex stance;

        public NetState(ShPhysical physical)
        {
            timestamp = MonoBehaviourSingleton<SceneManager>.Instance.time;
            position = physical.GetPosition();
            rotation = physical.GetRotation();
            stance = physical.GetStanceIndex();
        }

        public void Set(Vector3 p, Quaternion r, StanceIndex s)
        {
            // Stamps the current scene time, unlike Set(NetState), which keeps the source's
            // timestamp.
            timestamp = MonoBehaviourSingleton<SceneManager>.Instance.time;
            position = p;
            rotation = r;
            stance = s;
        }

        public void Set(NetState s)
        {
            timestamp = s.timestamp;
            position = s.position;
            rotation = s.rotation;
            stance = s.stance;
        }
    }

    public struct Packet
    {
        private readonly PacketFlags channel;
        private readonly byte[] buffer;

        public Packet(PacketFlags channel)
        {
            this.channel = channel;
            // Copies only the bytes written so far, so the packet must be built after the message
            // is written and before the writer is reused.
            buffer = new byte[Buffers.writer.Position()];
            System.Array.Copy(Buffers.writeBuffer, buffer, Buffers.writer.Position());
        }

        public void SendToPlayer(ShPlayer player)
        {
            // Rewrites the saved bytes at the start of the shared write buffer, overwriting
            // whatever was there, then sends from it to this player's connection.
            Buffers.writer.SeekZero();
            foreach (byte b in buffer)
            {
                Buffers.writer.Write(b);
            }
            player.manager.svManager.SendToConnection(player.svPlayer.connection, channel);
        }
    }
}
