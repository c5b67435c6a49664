/*
 * Encodes and decodes XDR-style values. Unsigned 32-bit integers are written big-endian, booleans
 * as such integers, and byte arrays and ASCII strings are padded to a four-byte boundary, with a
 * length prefix for the variable forms. Writer builds byte arrays; Reader decodes from a buffer at
 * a given offset without returning how far it read.
 */
using System;
using System.Linq;
using System.Text;

namespace XDR
{
    public static class Writer
    {
        const int bytes_per_integer = 4;

        public static byte[] ToUnsigned(UInt32 data)
        {
            byte[] ret = BitConverter.GetBytes(data);

            // BitConverter uses host order, so on little-endian hosts the bytes are reversed; 1
            // becomes 00 00 00 01.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(ret);

            return ret;
        }

        public static byte[] ToOpaqueFixed(byte[] data)
        {
            // Pads to the next multiple of four: 5 bytes give alignment 1 and pad 3, so the result
            // is 8 bytes ending in three zeros.
            int alignment = data.Length % bytes_per_integer;
            int pad = alignment == 0 ? 0 : bytes_per_integer - alignment;

            byte[] ret = new byte[data.Length + pad];
            data.CopyTo(ret, 0);

            if (pad > 0)
                for (int i = data.Length; i != ret.Length; i++)
                    ret[i] = 0;

            return ret;
        }

        public static byte[] ToOpageVariable(byte[] data)
        {
            byte[] opaque_fixed = ToOpaqueFixed(data);
            byte[] length = ToUnsigned((uint)data.Length);

            // Sized for the padded data; the raw bytes are copied and the tail stays zero from
            // allocation, so 5 data bytes give 4 + 5 + 3 zero bytes, 12 in all.
            byte[] ret = new byte[opaque_fixed.Length + length.Length];

            length.CopyTo(ret, 0);
            data.CopyTo(ret, length.Length);

            return ret;
        }

        public static byte[] ToBoolean(bool data)
        {
            return ToUnsigned(data ? 1u : 0u);
        }

        public static byte[] ToString(string text)
        {
            // Encoding.ASCII turns characters outside ASCII into '?'.
            return ToOpageVariable(Encoding.ASCII.GetBytes(text).Select(chars => chars).ToArray());
        }
    }

    public static class Reader
    {
        const uint bytes_per_integer = 4;

        public static UInt32 ToUInt32(byte[] data, uint offset)
        {
            byte[] data1 = new byte[bytes_per_integer];

            Array.Copy(data, offset, data1, 0, bytes_per_integer);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(data1);
                return BitConverter.ToUInt32(data1, 0);
            }
            else
                return BitConverter.ToUInt32(data1, 0);
        }

        public static bool ToBoolean(byte[] data, uint offset)
        {
            return ToUInt32(data, offset) != 0;
        }

        public static string ToString(byte[] data, uint offset)
        {
            uint length = ToUInt32(data, offset);
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            // Reads length bytes right after the four-byte prefix; padding is not skipped, so a
            // caller reading further must advance 4 + length rounded up to a multiple of four.
            return encoding.GetString(data, (int)offset + (int)bytes_per_integer, (int)length);
        }

        // Private
        static byte[] ReverseBytes(byte[] data, uint offset)
        {
            byte[] data1 = new byte[bytes_per_integer];

            Array.Copy(data, (int)offset, data1, 0, bytes_per_integer);
            Array.Reverse(data1);

            return data1;
        }
    }
}
