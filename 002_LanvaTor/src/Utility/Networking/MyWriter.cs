/*
 * Extends BinaryWriter with a table from runtime type to write method, so WriteGeneric can
 * serialize a boxed value by looking up its exact type and calling the matching Write overload.
 * Vector3, Quaternion and Color values are flattened into consecutive floats, while byte arrays,
 * sized arrays and strings carry a length prefix ahead of their content. Position and SeekZero let
 * a caller measure how much has been written and rewind to reuse the same stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using LanvaTor.Utility.Callbacks;

namespace LanvaTor.Utility.Networking
{
    public class MyWriter : BinaryWriter
    {
        /// <summary>
        /// Keys are matched by exact runtime type, so any type not listed here has no entry.
        /// </summary>
        readonly Dictionary<Type, MyCallback<object>> genericWriter;
        public MyWriter(Stream input, Encoding encoding, bool leaveOpen) : base(input, encoding, leaveOpen)
        {
            genericWriter = new Dictionary<Type, MyCallback<object>>
            {
                { typeof(int), WriteInt },
                { typeof(byte), WriteByte },
                { typeof(bool), WriteBool },
                { typeof(float), WriteFloat },

                { typeof(ulong), WriteULong },
                { typeof(Vector3), WriteVector3 },
                { typeof(Quaternion), WriteQuaternion },
                { typeof(SizedArray), WriteSizedArray },
                { typeof(byte[]), WriteByteArray },

                { typeof(string), WriteString },
                { typeof(Color), WriteColor }

            };
        }

        public int Position()
        {
            // Flushing first makes the base stream's position include output still held by the
            // writer.
            Flush();
            return (int)BaseStream.Position;
        }
        public void SeekZero()
        {
            // Seeking does not shorten the stream, so bytes written earlier beyond the new
            // position remain until they are overwritten.
            Seek(0, SeekOrigin.Begin);
        }


        public void WriteGeneric(object value)
        {
            // A null value throws on GetType. A type with no entry is skipped without writing
            // anything or raising an error.
            if (genericWriter.TryGetValue(value.GetType(), out MyCallback<object> func))
                func.Invoke(value);
        }
        public void WriteInt(object value) => Write((int)value);
        public void WriteByte(object value) => Write((byte)value);
        public void WriteBool(object value) => Write((bool)value);
        public void WriteFloat(object value) => Write((float)value);
        public void WriteULong(object value) => Write((ulong)value);

        public void WriteVector3(object value)
        {
            Vector3 v = (Vector3)value;
            Write(v.x);
            Write(v.y);
            Write(v.z);
        }
        public void WriteQuaternion(object value)
        {
            Quaternion q = (Quaternion)value;
            Write(q.x);
            Write(q.y);
            Write(q.z);
            Write(q.w);
        }
        public void WriteSizedArray(object value)
        {
            SizedArray s = (SizedArray)value;
            Write(s.size);
            // Writes the size, then only the first size elements of the array, so any capacity
            // beyond size is not sent.
            Write(s.array, 0, s.size);
        }
        public void WriteByteArray(object value)
        {
            byte[] buffer = (byte[])value;
            Write(buffer.Length);
            Write(buffer);
        }
        public void WriteString(object value) => Write((string)value);
        public void WriteColor(object value)
        {
            Color c = (Color)value;
            Write(c.r);
            Write(c.g);
            Write(c.b);
            Write(c.a);
        }
    }
}
