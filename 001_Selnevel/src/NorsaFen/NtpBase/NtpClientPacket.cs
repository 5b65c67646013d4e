using System;
using System.Net.Sockets;

namespace NorsaFen.NtpBase
{
    /// <summary>
    /// Client-side packet built from the raw bytes of a time-server reply.
    /// </summary>
    public class NtpClientPacket : NtpPacket
    {
        /// <summary>Creates an NTP-Client-Packet from the server response.</summary>
        /// <remarks>Use this constructor to process the response.</remarks>
        public NtpClientPacket(Byte[] serverResponse)
        {
            Bytes = serverResponse;
        }
    }
}
