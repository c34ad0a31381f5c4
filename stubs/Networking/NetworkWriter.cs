// Stand-in for UNet's NetworkWriter and NetworkReader (namespace UnityEngine.Networking), written
// for this project; it is not Unity's code. Real binary writing and reading: fixed-size values
// little-endian, packed unsigned integers as a variable-length encoding (7 bits a byte, low bits
// first, the high bit set on every byte but the last), strings as a UInt16 byte count followed by
// their UTF-8 bytes (null is written as the empty string), booleans as one byte.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        byte[] buffer;
        int position;

        public NetworkWriter() { buffer = new byte[64]; }

        public byte[] ToArray()
        {
            var copy = new byte[position];
            Array.Copy(buffer, copy, position);
            return copy;
        }

        void Put(byte b)
        {
            if (position == buffer.Length) Array.Resize(ref buffer, Math.Max(64, buffer.Length * 2));
            buffer[position++] = b;
        }

        void PutLittleEndian(ulong v, int size)
        {
            for (int i = 0; i < size; i++) Put((byte)(v >> (8 * i)));
        }

        public void Write(byte value) { Put(value); }
        public void Write(bool value) { Put(value ? (byte)1 : (byte)0); }
        public void Write(short value) { PutLittleEndian((ushort)value, 2); }
        public void Write(ushort value) { PutLittleEndian(value, 2); }
        public void Write(int value) { PutLittleEndian((uint)value, 4); }
        public void Write(uint value) { PutLittleEndian(value, 4); }
        public void Write(long value) { PutLittleEndian((ulong)value, 8); }
        public void Write(ulong value) { PutLittleEndian(value, 8); }
        public void Write(float value) { Write(BitConverter.SingleToInt32Bits(value)); }
        public void Write(double value) { Write(BitConverter.DoubleToInt64Bits(value)); }

        public void Write(string value)
        {
            if (value == null) { Write((ushort)0); return; }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            if (bytes.Length > ushort.MaxValue)
                throw new IndexOutOfRangeException("NetworkWriter.Write(string): " + bytes.Length + " bytes is more than a UInt16 count allows");
            Write((ushort)bytes.Length);
            foreach (byte b in bytes) Put(b);
        }

        public void WritePackedUInt32(uint value) { WritePackedUInt64(value); }

        public void WritePackedUInt64(ulong value)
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

        public NetworkReader(byte[] buffer) { this.buffer = buffer ?? new byte[0]; length = this.buffer.Length; }
        /// <summary>Reads the bytes written so far by the writer.</summary>
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }

        byte Take()
        {
            if (position >= length) throw new IndexOutOfRangeException("NetworkReader: read past the end (" + length + " bytes)");
            return buffer[position++];
        }

        ulong TakeLittleEndian(int size)
        {
            ulong v = 0;
            for (int i = 0; i < size; i++) v |= (ulong)Take() << (8 * i);
            return v;
        }

        public byte ReadByte() { return Take(); }
        public bool ReadBoolean() { return Take() != 0; }
        public short ReadInt16() { return (short)TakeLittleEndian(2); }
        public ushort ReadUInt16() { return (ushort)TakeLittleEndian(2); }
        public int ReadInt32() { return (int)TakeLittleEndian(4); }
        public uint ReadUInt32() { return (uint)TakeLittleEndian(4); }
        public long ReadInt64() { return (long)TakeLittleEndian(8); }
        public ulong ReadUInt64() { return TakeLittleEndian(8); }
        public float ReadSingle() { return BitConverter.Int32BitsToSingle(ReadInt32()); }
        public double ReadDouble() { return BitConverter.Int64BitsToDouble(ReadInt64()); }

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
            ulong v = ReadPackedUInt64();
            if (v > uint.MaxValue) throw new IndexOutOfRangeException("NetworkReader.ReadPackedUInt32: " + v + " does not fit");
            return (uint)v;
        }

        public ulong ReadPackedUInt64()
        {
            ulong v = 0;
            for (int shift = 0; shift < 64; shift += 7)
            {
                byte b = Take();
                v |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return v;
            }
            throw new FormatException("NetworkReader.ReadPackedUInt64: more than 10 bytes");
        }
    }
}
