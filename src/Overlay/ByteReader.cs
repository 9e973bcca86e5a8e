/*
 * Reads little-endian integers of one to four bytes and fixed-length strings from a byte array at
 * a given offset. Each reader first checks that every requested byte lies inside the array, and
 * throws a plain exception with a string-table message if any does not. The string readers return
 * StringTable.GetString31 for a zero length before any bounds check, then decode the bytes as
 * Latin-1, UTF-8 or code page 949.
 */
using System.Text;
using App.Strings;

namespace Overlay
{
    internal class ByteReader
    {
        public static byte ReadUInt8(byte[] data, uint offset)
        {
            // The uint offset is compared with the int limit in long, so on an empty array the
            // limit is -1 and every offset is rejected.
            if (offset > data.Length - 1)
            {
                throw new System.Exception(StringTable.GetString30());
            }
            return data[offset];
        }

        /// <summary>
        /// Does the same check and returns the same byte as ReadUInt8, only widened to uint.
        /// </summary>
        public static uint ReadByteValue(byte[] data, uint offset)
        {
            if (offset > data.Length - 1)
            {
                throw new System.Exception(StringTable.GetString30());
            }
            return data[offset];
        }

        public static uint ReadUInt16(byte[] data, uint offset)
        {
            if (offset > data.Length - 2)
            {
                throw new System.Exception(StringTable.GetString30());
            }
            // The low byte comes first, so the bytes 0x34 0x12 give 0x1234.
            return ((uint)data[offset + 1] << 8) + data[offset];
        }

        public static uint ReadUInt32(byte[] data, uint offset)
        {
            if (offset > data.Length - 4)
            {
                throw new System.Exception(StringTable.GetString30());
            }
            // For example, the bytes 01 00 00 80 give 0x80000001.
            return ((uint)data[offset + 3] << 24) + ((uint)data[offset + 2] << 16) + ((uint)data[offset + 1] << 8) + data[offset];
        }

        public static int ReadInt32(byte[] data, uint offset)
        {
            if (offset > data.Length - 4)
            {
                throw new System.Exception(StringTable.GetString30());
            }
            // The shifts are done on int, so a top byte of 0x80 or more gives a negative result;
            // FF FF FF FF gives -1.
            return (data[offset + 3] << 24) + (data[offset + 2] << 16) + (data[offset + 1] << 8) + data[offset];
        }

        public static uint ReadUInt24(byte[] data, uint offset)
        {
            if (offset > data.Length - 3)
            {
                throw new System.Exception(StringTable.GetString30());
            }
            // The bytes 0x10 0x20 0x30 give 0x302010.
            return ((uint)data[offset + 2] << 16) + ((uint)data[offset + 1] << 8) + data[offset];
        }

        public static string ReadLatin1String(byte[] data, uint offset, uint length)
        {
            if (length == 0u)
            {
                return StringTable.GetString31();
            }
            // This is computed in long, so a length larger than the array makes the limit negative
            // and is rejected rather than wrapping.
            if (offset > data.Length - length)
            {
                throw new System.Exception(StringTable.GetString30());
            }
            char[] chars = new char[length];
            for (int i = 0; i < length; i++)
            {
                // Each byte becomes the char with the same code, which is Latin-1 decoding.
                chars[i] = (char)data[offset + i];
            }
            return new string(chars);
        }

        public static string ReadUtf8String(byte[] data, uint offset, uint length)
        {
            if (length == 0u)
            {
                return StringTable.GetString31();
            }
            if (offset > data.Length - length)
            {
                throw new System.Exception(StringTable.GetString30());
            }
            return System.Text.Encoding.UTF8.GetString(data, (int)offset, (int)length);
        }

        public static string ReadCp949String(byte[] data, uint offset, uint length)
        {
            if (length == 0u)
            {
                return StringTable.GetString31();
            }
            if (offset > data.Length - length)
            {
                throw new System.Exception(StringTable.GetString30());
            }
            return Cp949Encoding.GetString(data, (int)offset, (int)length);
        }

        private static readonly System.Text.Encoding Cp949Encoding = System.Text.Encoding.GetEncoding(949);
    }
}
