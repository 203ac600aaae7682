/*
 * BinaryReader with helpers for reading Unity vectors, quaternions and colours as consecutive
 * 32-bit floats, plus helpers for reporting and resetting the stream position.
 */
using System.IO;
using System.Text;
using UnityEngine;

namespace LanvaTor.Utility.Networking
{
    public class MyReader : BinaryReader
    {
        private readonly long maxSendLimit;

        public MyReader(Stream input, Encoding encoding, bool leaveOpen) : base(input, encoding, leaveOpen)
        {
            // Length-prefixed arrays are capped at a quarter of the stream length; for the 4 MiB
            // shared read buffer, that cap is 1 MiB.
            maxSendLimit = input.Length / 4;
        }

        public long Position()
        {
            return BaseStream.Position;
        }

        public void SeekZero()
        {
            BaseStream.Seek(0, SeekOrigin.Begin);
        }

        public Vector3 ReadVector3()
        {
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Quaternion ReadQuaternion()
        {
            return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        public byte[] ReadBytesAndSize()
        {
            int size = ReadInt32();
            // A larger size returns null and consumes only the 4-byte length, leaving the payload
            // unread.
            if (size <= maxSendLimit)
            {
                return ReadBytes(size);
            }
            return null;
        }

        public Color ReadColor()
        {
            return new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }
    }
}
