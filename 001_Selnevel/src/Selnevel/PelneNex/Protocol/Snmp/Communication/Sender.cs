/*
 * Sends UDP datagrams from a socket created and bound in the constructor to the given local port,
 * with address reuse enabled. SendMessage checks that the destination is non-null and matches the
 * family, and that the payload is non-null. It then sends the whole array as one datagram. Stop
 * and Dispose both close the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Selnevel.PelneNex.Protocol.Snmp.Communication
{
    /// <summary>
    /// 送信ソケットを扱います
    /// </summary>
    public class Sender:IDisposable
    {
        /// <summary>
        /// UDPのソケット
        /// </summary>
        private readonly UdpClient m_udpClient;

        /// <summary>
        /// アドレスタイプ
        /// </summary>
        private readonly AddressFamily m_family;

        /// <summary>
        /// 送信ソケットを開くために必要な情報を受け取りインスタンスを初期化
        /// </summary>
        /// <param name="i_srcPort">送信側のポート番号</param>
        /// <param name="i_family">アドレスタイプ</param>
        public Sender(int i_srcPort, AddressFamily i_family = AddressFamily.InterNetwork)
        {
            m_family = i_family;

            //UDP initialize
            m_udpClient = new UdpClient(m_family);
            m_udpClient.ExclusiveAddressUse = false;
            m_udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // InterNetwork binds to the IPv4 any-address, and every other family binds to the IPv6
            // one. A port of 0 lets the system choose the local port.
            m_udpClient.Client.Bind(new System.Net.IPEndPoint(m_family == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any, i_srcPort));
        }

        /// <summary>
        /// UDPの送信
        /// </summary>
        /// <param name="i_dstPort">送信先のポート番号</param>
        /// <param name="i_dstIpAddress">送信先のIPアドレス</param>
        /// <param name="i_message">送信するUDPパケットBuffer</param>
        public void SendMessage(int i_dstPort, IPAddress i_dstIpAddress, byte[] i_message)
        {
            if(i_dstIpAddress == null)
            {
                throw new ArgumentNullException("i_dstIpAddress");
            }

            // An IPv4 address given to an IPv6 sender, or the reverse, is rejected before any
            // socket call.
            if(i_dstIpAddress.AddressFamily != m_family)
            {
                throw new ArgumentException("address family mismatch.");
            }

            if(i_message == null)
            {
                throw new ArgumentNullException("i_message");
            }

            IPEndPoint remoteEndPoint = new IPEndPoint(i_dstIpAddress, i_dstPort);

            // The full length of the array is sent, so callers must pass a buffer holding exactly
            // the message.
            m_udpClient.Send(i_message, i_message.Length, remoteEndPoint);
        }

        /// <summary>
        /// 送信ソケットの終了
        /// </summary>
        public void Stop()
        {
            // Stop is another way to call Dispose.
            Dispose();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // There is no null check because the constructor always creates the socket.
                m_udpClient.Close();
            }
        }

        /// <summary>
        /// リソースを破棄します
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
