/*
 * Wraps a MemoryStream as either a writer or a reader for a simple binary message format, and
 * passes data to and from Lua through LuaByteBuffer. Integers are stored big-endian: values are
 * swapped with IPAddress host/network order before BinaryWriter or BinaryReader handles them.
 * Floats and doubles keep BinaryWriter's little-endian layout. Strings, and byte blocks written
 * with a length, carry a 4-byte big-endian length prefix that the matching Read methods consume
 * first. A buffer built without data can only be written and one built from data can only be read,
 * because the other helper stays null.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Net;

namespace Framework
{
    public class ByteBuffer
    {
        MemoryStream stream = null;
        BinaryWriter writer = null;
        BinaryReader reader = null;

        public ByteBuffer()
        {
            stream = new MemoryStream();
            writer = new BinaryWriter(stream);
        }

        /// <summary>
        /// A null array gives the same write-mode buffer as the parameterless constructor.
        /// </summary>
        public ByteBuffer(byte[] data)
        {
            if (data != null)
            {
                stream = new MemoryStream(data);
                reader = new BinaryReader(stream);
            }
            else
            {
                stream = new MemoryStream();
                writer = new BinaryWriter(stream);
            }
        }

        /// <summary>
        /// Either helper may be null depending on which constructor was used; after Close every
        /// field is null, so any further call on this instance throws.
        /// </summary>
        public void Close()
        {
            if (writer != null) writer.Close();
            if (reader != null) reader.Close();

            stream.Close();
            writer = null;
            reader = null;
            stream = null;
        }

        public void WriteByte(byte v)
        {
            writer.Write(v);
        }

        public void WriteInt(int v)
        {
            writer.Write(IPAddress.HostToNetworkOrder(v));
        }

        /// <summary>
        /// Goes through short because HostToNetworkOrder has no ushort overload; the bit pattern is
        /// kept, so 0xABCD is written as the bytes AB CD.
        /// </summary>
        public void WriteUShort(ushort v)
        {
            writer.Write((ushort)IPAddress.HostToNetworkOrder((short)v));
        }

        public void WriteLong(long v)
        {
            writer.Write(IPAddress.HostToNetworkOrder(v));
        }

        public void WriteFloat(float v)
        {
            writer.Write(v);
        }

        public void WriteDouble(double v)
        {
            writer.Write(v);
        }

        /// <summary>
        /// The prefix is the UTF-8 byte count, not the character count: "hi" becomes 00 00 00 02 68
        /// 69.
        /// </summary>
        public void WriteString(string v)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(v);
            WriteInt(bytes.Length);
            writer.Write(bytes);
        }

        /// <summary>
        /// With isWriteLength false, the reader must know the length in advance and use
        /// ReadBytes(int).
        /// </summary>
        public void WriteBytes(byte[] v, Boolean isWriteLength)
        {
            if (isWriteLength)
            {
                WriteInt(v.Length);
            }
            writer.Write(v);
        }

        public void WriteBuffer(LuaInterface.LuaByteBuffer strBuffer, Boolean isWriteLength)
        {
            WriteBytes(strBuffer.buffer, isWriteLength);
        }

        public byte ReadByte()
        {
            return reader.ReadByte();
        }

        public int ReadInt()
        {
            return IPAddress.NetworkToHostOrder(reader.ReadInt32());
        }

        /// <summary>
        /// Casting through short and back to ushort restores values above 32767; for example, the
        /// bytes FF FF read back as 65535.
        /// </summary>
        public ushort ReadUShort()
        {
            return (ushort)IPAddress.NetworkToHostOrder(reader.ReadInt16());
        }

        public long ReadLong()
        {
            return IPAddress.NetworkToHostOrder(reader.ReadInt64());
        }

        public float ReadFloat()
        {
            byte[] bytes = BitConverter.GetBytes(reader.ReadSingle());
            return BitConverter.ToSingle(bytes, 0);
        }

        public double ReadDouble()
        {
            byte[] bytes = BitConverter.GetBytes(reader.ReadDouble());
            return BitConverter.ToDouble(bytes, 0);
        }

        public string ReadString()
        {
            int length = ReadInt();
            byte[] bytes = new byte[length];
            bytes = reader.ReadBytes(length);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        public byte[] ReadBytes()
        {
            int length = ReadInt();
            return reader.ReadBytes(length);
        }

        public byte[] ReadBytes(int len)
        {
            return reader.ReadBytes(len);
        }

        /// <summary>
        /// At the end of the stream this returns an empty buffer instead of throwing; otherwise it
        /// expects a 4-byte length prefix, as written by WriteBytes with isWriteLength true.
        /// </summary>
        public LuaInterface.LuaByteBuffer ReadBuffer()
        {
            if (!IsEnd())
            {
                byte[] bytes = ReadBytes();
                return new LuaInterface.LuaByteBuffer(bytes);
            }
            else
            {
                byte[] bytes = new byte[0];
                return new LuaInterface.LuaByteBuffer(bytes);
            }
        }

        public LuaInterface.LuaByteBuffer ReadBuffer(int len)
        {
            if (!IsEnd())
            {
                byte[] bytes = ReadBytes(len);
                return new LuaInterface.LuaByteBuffer(bytes);
            }
            else
            {
                byte[] bytes = new byte[0];
                return new LuaInterface.LuaByteBuffer(bytes);
            }
        }

        /// <summary>
        /// Flushes before copying so bytes still held by the writer are included; it needs the
        /// writer, so it works only on a write-mode buffer.
        /// </summary>
        public byte[] ToArray()
        {
            writer.Flush();
            return stream.ToArray();
        }

        public void Flush()
        {
            writer.Flush();
        }

        public Boolean IsEnd()
        {
            return stream.Position >= stream.Length;
        }

        public void SetPosition(int position)
        {
            stream.Position = position;
        }

        public int GetLength()
        {
            return (int)stream.Length;
        }
    }
}
