using System;

namespace NorsaFen.NtpBase
{
    /// <summary>
    /// A 48-byte NTP packet. Timestamps are 64-bit big-endian values: whole seconds since
    /// 1900-01-01 UTC, then the fraction of a second in units of 2^-32 s.
    /// </summary>
    public class NtpPacket
    {
        private static readonly DateTime Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>The raw packet.</summary>
        public Byte[] Bytes { get; protected set; }

        /// <summary>The time at which the sender sent the packet (bytes 40-47).</summary>
        public DateTime TransmitTimestamp
        {
            get { return ReadTimestamp(Bytes, 40); }
        }

        protected static DateTime ReadTimestamp(Byte[] bytes, int offset)
        {
            ulong seconds = ((ulong)bytes[offset] << 24) | ((ulong)bytes[offset + 1] << 16) | ((ulong)bytes[offset + 2] << 8) | bytes[offset + 3];
            ulong fraction = ((ulong)bytes[offset + 4] << 24) | ((ulong)bytes[offset + 5] << 16) | ((ulong)bytes[offset + 6] << 8) | bytes[offset + 7];
            return Epoch.AddTicks((long)(seconds * TimeSpan.TicksPerSecond + (fraction * TimeSpan.TicksPerSecond >> 32)));
        }

        protected static void WriteTimestamp(Byte[] bytes, int offset, DateTime utc)
        {
            long ticks = (utc - Epoch).Ticks;
            ulong seconds = (ulong)(ticks / TimeSpan.TicksPerSecond);
            ulong fraction = ((ulong)(ticks % TimeSpan.TicksPerSecond) << 32) / TimeSpan.TicksPerSecond;
            for (int i = 0; i < 4; i++)
            {
                bytes[offset + i] = (byte)(seconds >> (24 - 8 * i));
                bytes[offset + 4 + i] = (byte)(fraction >> (24 - 8 * i));
            }
        }
    }
}
