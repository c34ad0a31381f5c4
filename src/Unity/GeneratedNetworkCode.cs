/*
 * Serializes string, Int32 and Boolean arrays onto a UnityEngine.Networking NetworkWriter and
 * reads them back from a NetworkReader. Every array writer emits a UInt16 element count followed
 * by each element in index order. Each reader consumes that count first, allocates an array of
 * that size and fills it in the same order, so a reader must be paired with a writer of the same
 * element type. Null arrays are written as a count of zero and therefore come back as empty
 * arrays, not null.
 */
using System;

namespace Unity
{
    /// <summary>
    /// Holds only static helpers and no state, so calls may come in any order as long as each read
    /// mirrors the write that produced the bytes.
    /// </summary>
    public class GeneratedNetworkCode
    {
        public static void _WriteArrayString_None(UnityEngine.Networking.NetworkWriter writer, string[] value)
        {
            // A null array writes the same single zero count as an empty array, and the reader
            // cannot tell the two apart.
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            // The cast keeps only the low 16 bits of the length: 70000 elements give a count of
            // 4464, and the loop then writes only the first 4464 elements, so the written count
            // still matches the elements that follow it.
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            // The counter shares num's UInt16 type, and since num2 < num ≤ 65535 the increment
            // never wraps.
            for (UInt16 num2 = (UInt16)0; num2 < num; num2 = (UInt16)(num2 + 1))
            {
                writer.Write(value[num2]);
            }
        }
        
        /// <summary>
        /// Produces the same bytes as _WriteArrayString_None, so its output can be read by
        /// _ReadArrayString_None.
        /// </summary>
        public static void WriteStringArraySecond(UnityEngine.Networking.NetworkWriter writer, string[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 num2 = (UInt16)0; num2 < num; num2 = (UInt16)(num2 + 1))
            {
                writer.Write(value[num2]);
            }
        }
        
        public static void WriteStringArrayThird(UnityEngine.Networking.NetworkWriter writer, string[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 num2 = (UInt16)0; num2 < num; num2 = (UInt16)(num2 + 1))
            {
                writer.Write(value[num2]);
            }
        }
        
        public static void _WriteArrayInt32_None(UnityEngine.Networking.NetworkWriter writer, Int32[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 num2 = (UInt16)0; num2 < num; num2 = (UInt16)(num2 + 1))
            {
                // Casting to UInt32 reinterprets the bits, so -1 is written in packed form as
                // 4294967295.
                writer.WritePackedUInt32((UInt32)value[num2]);
            }
        }
        
        /// <summary>
        /// Same layout as _WriteArrayInt32_None: a UInt16 count, then one packed UInt32 per
        /// element.
        /// </summary>
        public static void WriteInt32ArraySecond(UnityEngine.Networking.NetworkWriter writer, Int32[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 num2 = (UInt16)0; num2 < num; num2 = (UInt16)(num2 + 1))
            {
                writer.WritePackedUInt32((UInt32)value[num2]);
            }
        }
        
        public static void WriteInt32ArrayThird(UnityEngine.Networking.NetworkWriter writer, Int32[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 num2 = (UInt16)0; num2 < num; num2 = (UInt16)(num2 + 1))
            {
                writer.WritePackedUInt32((UInt32)value[num2]);
            }
        }
        
        public static void _WriteArrayBoolean_None(UnityEngine.Networking.NetworkWriter writer, Boolean[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 num2 = (UInt16)0; num2 < num; num2 = (UInt16)(num2 + 1))
            {
                // Each Boolean goes through the writer's Boolean overload and is matched by
                // ReadBoolean on the reading side.
                writer.Write(value[num2]);
            }
        }
        
        public static void WriteStringArrayFourth(UnityEngine.Networking.NetworkWriter writer, string[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 num2 = (UInt16)0; num2 < num; num2 = (UInt16)(num2 + 1))
            {
                writer.Write(value[num2]);
            }
        }
        
        public static string[] _ReadArrayString_None(UnityEngine.Networking.NetworkReader reader)
        {
            // The count is a UInt16 widened to Int32, so it lies between 0 and 65535 and the
            // allocation size is never negative.
            Int32 num = (Int32)reader.ReadUInt16();
            string[] array = new string[num];
            // A zero count returns the freshly allocated empty array, which is how a null array
            // sent by a writer arrives.
            if (num == 0)
            {
                return array;
            }
            // The cast through UInt16 leaves i unchanged here, because i always stays below num.
            for (Int32 i = 0; i < num; i = (Int32)((UInt16)(i + 1)))
            {
                array[i] = reader.ReadString();
            }
            return array;
        }
        
        public static Int32[] _ReadArrayInt32_None(UnityEngine.Networking.NetworkReader reader)
        {
            Int32 num = (Int32)reader.ReadUInt16();
            Int32[] array = new Int32[num];
            if (num == 0)
            {
                return array;
            }
            for (Int32 i = 0; i < num; i = (Int32)((UInt16)(i + 1)))
            {
                // Casting the packed UInt32 back to Int32 undoes the writer's reinterpretation, so
                // 4294967295 becomes -1 again.
                array[i] = (Int32)reader.ReadPackedUInt32();
            }
            return array;
        }
        
        public static Boolean[] _ReadArrayBoolean_None(UnityEngine.Networking.NetworkReader reader)
        {
            Int32 num = (Int32)reader.ReadUInt16();
            Boolean[] array = new Boolean[num];
            if (num == 0)
            {
                return array;
            }
            for (Int32 i = 0; i < num; i = (Int32)((UInt16)(i + 1)))
            {
                array[i] = reader.ReadBoolean();
            }
            return array;
        }
        
        public static void _WriteTimeSpan_None(UnityEngine.Networking.NetworkWriter writer, TimeSpan value)
        {
        }
        
        public static TimeSpan _ReadTimeSpan_None(UnityEngine.Networking.NetworkReader reader)
        {
            return new TimeSpan();
        }
    }
}
