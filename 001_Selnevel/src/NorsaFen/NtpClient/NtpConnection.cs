using System;
using System.Net.Sockets;
using NorsaFen.NtpBase;

namespace NorsaFen.NtpClient
{
    /// <summary>
    /// Asks one time server for the current time over NTP (UDP port 123).
    /// </summary>
    public class NtpConnection
    {
        private readonly string server;

        public NtpConnection(string server)
        {
            this.server = server;
        }

        /// <summary>
        /// Sends a client request (version 3, mode 3) and returns the server's transmit time in
        /// UTC. Throws a SocketException when no reply comes within 5 seconds.
        /// </summary>
        public DateTime GetUtc()
        {
            Byte[] request = new Byte[48];
            request[0] = 0x1B;
            using (var udpClient = new UdpClient())
            {
                udpClient.Client.ReceiveTimeout = 5000;
                udpClient.Connect(server, 123);
                udpClient.Send(request, request.Length);
                System.Net.IPEndPoint remote = null;
                return new NtpClientPacket(udpClient.Receive(ref remote)).TransmitTimestamp;
            }
        }
    }
}
