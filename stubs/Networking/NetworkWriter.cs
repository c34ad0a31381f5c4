// Stand-in for UNet's NetworkWriter and NetworkReader (namespace UnityEngine.Networking), written
// for this project; it is not Unity's code. Real binary writing and reading of what the game sends:
// UInt16 little-endian, packed unsigned integers as a variable-length encoding (7 bits a byte, low
// bits first, the high bit set on every byte but the last), strings as a UInt16 byte count followed
// by their UTF-8 bytes (null is written as the empty string), booleans as one byte.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        internal byte[] buffer = new byte[64];
        internal int position;

        void Put(byte b)
        {
            if (position == buffer.Length) Array.Resize(ref buffer, buffer.Length * 2);
            buffer[position++] = b;
        }

        public void Write(bool value) { Put(value ? (byte)1 : (byte)0); }
        public void Write(ushort value) { Put((byte)value); Put((byte)(value >> 8)); }

        public void Write(string value)
        {
            if (value == null) { Write((ushort)0); return; }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            if (bytes.Length > ushort.MaxValue)
                throw new IndexOutOfRangeException("NetworkWriter.Write(string): " + bytes.Length + " bytes is more than a UInt16 count allows");
            Write((ushort)bytes.Length);
            foreach (byte b in bytes) Put(b);
        }

        public void WritePackedUInt32(uint value)
        {
            while (value >= 0x80)
            {
                Put((byte)(value | 0x80));
                value >>= 7;
            }
            Put((byte)value);
        }
    }

    public class NetworkReader
    {
        readonly byte[] buffer;
        readonly int length;
        int position;

        /// <summary>Reads the bytes written so far by the writer.</summary>
        public NetworkReader(NetworkWriter writer) { buffer = writer.buffer; length = writer.position; }

        byte Take()
        {
            if (position >= length) throw new IndexOutOfRangeException("NetworkReader: read past the end (" + length + " bytes)");
            return buffer[position++];
        }

        public bool ReadBoolean() { return Take() != 0; }
        public ushort ReadUInt16() { return (ushort)(Take() | Take() << 8); }

        public string ReadString()
        {
            int count = ReadUInt16();
            if (count == 0) return string.Empty;
            if (position + count > length) throw new IndexOutOfRangeException("NetworkReader.ReadString: " + count + " bytes past the end");
            string s = Encoding.UTF8.GetString(buffer, position, count);
            position += count;
            return s;
        }

        public uint ReadPackedUInt32()
        {
            ulong v = 0;
            for (int shift = 0; shift < 35; shift += 7)
            {
                byte b = Take();
                v |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                {
                    if (v > uint.MaxValue) throw new IndexOutOfRangeException("NetworkReader.ReadPackedUInt32: " + v + " does not fit");
                    return (uint)v;
                }
            }
            throw new FormatException("NetworkReader.ReadPackedUInt32: more than 5 bytes");
        }
    }
}
