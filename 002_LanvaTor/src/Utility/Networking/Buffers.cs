/*
 * Shared 4 MiB (1 << 22 bytes) read and write buffers, wrapped in UTF-8 MyReader and MyWriter
 * streams and used as one global scratch area for networking. WriteObject appends each argument in
 * order through WriteGeneric.
 */
using System;
using System.IO;
using System.Text;

namespace LanvaTor.Utility.Networking
{
    public static class Buffers
    {
        public static byte[] readBuffer = new byte[1 << 22];
        public static byte[] writeBuffer = new byte[1 << 22];
        public static MyReader reader = new MyReader(new MemoryStream(readBuffer), Encoding.UTF8, false);
        public static MyWriter writer = new MyWriter(new MemoryStream(writeBuffer), Encoding.UTF8, false);

        public static void WriteObject(object[] args)
        {
            foreach (object arg in args)
            {
                writer.WriteGeneric(arg);
            }
        }

        public static void WriteObject(ValueType[] args)
        {
            foreach (ValueType arg in args)
            {
                writer.WriteGeneric(arg);
            }
        }
    }
}
