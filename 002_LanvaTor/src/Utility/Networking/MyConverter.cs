/*
 * Converts ints and floats to and from four-byte big-endian arrays. On little-endian hosts it
 * reverses BitConverter's output, so the byte order is the same on every machine. For example,
 * GetBytes(1) yields {0, 0, 0, 1}.
 */
using System;
using System.Linq;

namespace LanvaTor.Utility.Networking
{
    public static class MyConverter
    {
        public static byte[] GetBytes(int value)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.GetBytes(value).Reverse().ToArray();
            else
                return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(float value)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.GetBytes(value).Reverse().ToArray();
            else
                return BitConverter.GetBytes(value);
        }
        /// <summary>
        /// Expects exactly four bytes. On little-endian hosts the whole array is reversed before
        /// reading from offset 0, so a longer array would be read from its reversed tail.
        /// </summary>
        public static int ToInt32(byte[] value)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToInt32(value.Reverse().ToArray(), 0);
            else
                return BitConverter.ToInt32(value, 0);
        }

        public static float ToSingle(byte[] value)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToSingle(value.Reverse().ToArray(), 0);
            else
                return BitConverter.ToSingle(value, 0);
        }
    }
}
