using System;
using System.Collections.Generic;
using System.IO;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv.Utility
{
    /// <summary>
    /// Converts between numbers and the BER value, length and tag bytes. Every number is written
    /// big-endian in the fewest bytes: signed values in two's complement, unsigned values with a
    /// leading 00 when their top bit is set.
    /// </summary>
    public class TlvBitConverter
    {
        public int ToInt32(byte[] i_value, uint i_offset, uint i_length)
        {
            checkRange(i_value, i_offset, i_length, 4);
            // The first byte carries the sign, e.g. FF 7F gives -129.
            int result = (i_length > 0 && (i_value[i_offset] & 0x80) != 0) ? -1 : 0;
            for (uint i = 0; i < i_length; i++)
            {
                result = (result << 8) | i_value[i_offset + i];
            }
            return result;
        }

        public uint ToUInt32(byte[] i_value, uint i_offset, uint i_length)
        {
            return (uint)ToUInt64(i_value, i_offset, i_length, 4);
        }

        public ulong ToUInt64(byte[] i_value, uint i_offset, uint i_length)
        {
            return ToUInt64(i_value, i_offset, i_length, 8);
        }

        public byte[] GetBytes(int i_value)
        {
            var bytes = new List<byte>(bigEndian((ulong)(uint)i_value, 4));
            // A leading byte is redundant while it only repeats the sign of the next byte.
            while (bytes.Count > 1 && ((bytes[0] == 0x00 && (bytes[1] & 0x80) == 0) || (bytes[0] == 0xFF && (bytes[1] & 0x80) != 0)))
            {
                bytes.RemoveAt(0);
            }
            return bytes.ToArray();
        }

        public byte[] GetBytes(uint i_value)
        {
            return GetBytes((ulong)i_value);
        }

        public byte[] GetBytes(ulong i_value)
        {
            var bytes = new List<byte>(bigEndian(i_value, 8));
            while (bytes.Count > 1 && bytes[0] == 0x00)
            {
                bytes.RemoveAt(0);
            }
            // A set top bit would read back as negative, so a 00 goes in front, e.g. 200 gives 00 C8.
            if ((bytes[0] & 0x80) != 0)
            {
                bytes.Insert(0, 0x00);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Up to 127 the length is one byte; above it, 0x80 | n followed by n length bytes, e.g.
        /// 300 gives 82 01 2C.
        /// </summary>
        public byte[] GetBytesFromLength(uint i_length)
        {
            if (i_length <= Constants.OneByteLengthThreshold)
            {
                return new byte[] { (byte)i_length };
            }
            var bytes = new List<byte>(bigEndian(i_length, 4));
            while (bytes[0] == 0x00)
            {
                bytes.RemoveAt(0);
            }
            bytes.Insert(0, (byte)(0x80 | bytes.Count));
            return bytes.ToArray();
        }

        public byte[] GetBytesFromTagId(uint i_tagId)
        {
            var bytes = new List<byte>(bigEndian(i_tagId, 4));
            while (bytes.Count > 1 && bytes[0] == 0x00)
            {
                bytes.RemoveAt(0);
            }
            return bytes.ToArray();
        }

        private ulong ToUInt64(byte[] i_value, uint i_offset, uint i_length, uint i_size)
        {
            checkRange(i_value, i_offset, i_length, i_size + 1);
            // One more byte than the size is allowed only as the leading 00 of a high-bit value.
            if (i_length > i_size && i_value[i_offset] != 0x00)
            {
                throw new OverflowException();
            }
            ulong result = 0;
            for (uint i = 0; i < i_length; i++)
            {
                result = (result << 8) | i_value[i_offset + i];
            }
            return result;
        }

        private static void checkRange(byte[] i_value, uint i_offset, uint i_length, uint i_maxLength)
        {
            if (i_value == null || (ulong)i_offset + i_length > (ulong)i_value.Length)
            {
                throw new InvalidDataException();
            }
            if (i_length > i_maxLength)
            {
                throw new OverflowException();
            }
        }

        private static byte[] bigEndian(ulong i_value, int i_size)
        {
            var bytes = new byte[i_size];
            for (int i = i_size - 1; i >= 0; i--)
            {
                bytes[i] = (byte)i_value;
                i_value >>= 8;
            }
            return bytes;
        }
    }
}
