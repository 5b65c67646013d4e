using System;

namespace NorsaFen.NtpBase
{
    /// <summary>
    /// Server-side reply to a client request: mode 4 (server), stratum 1, the client's transmit
    /// time as originate time, and the local clock as reference, receive and transmit time.
    /// </summary>
    public class NtpServerPacket : NtpPacket
    {
        /// <summary>The time written into the reply, in UTC.</summary>
        public DateTime UTCTime { get; private set; }

        /// <summary>Builds the reply to the given 48-byte client request.</summary>
        public NtpServerPacket(Byte[] clientRequest)
        {
            UTCTime = DateTime.UtcNow;
            Bytes = new Byte[48];
            // LI 0 (no warning), the client's version number, mode 4.
            Bytes[0] = (byte)((clientRequest[0] & 0x38) | 4);
            Bytes[1] = 1;
            Bytes[2] = clientRequest[2];
            Bytes[3] = 0xEC; // precision 2^-20 s
            Bytes[12] = (byte)'L';
            Bytes[13] = (byte)'O';
            Bytes[14] = (byte)'C';
            Bytes[15] = (byte)'L';
            WriteTimestamp(Bytes, 16, UTCTime);
            Array.Copy(clientRequest, 40, Bytes, 24, 8);
            WriteTimestamp(Bytes, 32, UTCTime);
            WriteTimestamp(Bytes, 40, UTCTime);
        }
    }
}
