/*
 * Listens for UDP datagrams on a local port in a background task and hands each one, with its
 * sender's address, to a callback. StartReceiveMessage sets the started flag and runs the receive
 * loop. That loop creates and binds the socket, records the port actually bound, and receives
 * until a datagram from a loopback address starts with the stop flag. Stop sends that datagram to
 * the bound port. SourcePort and Stop both poll until binding has happened. When the loop ends, it
 * disposes the instance.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Threading;

namespace Selnevel.PelneNex.Protocol.Snmp.Communication
{
    /// <summary>
    /// 受信ソケットを扱います
    /// </summary>
    /// _srcPortに0を指定した際のポート番号を取得を実現するため、
    /// Socket(UDP)のBindを使用
    /// 自インスタンスからパケットを送信する宛先IPアドレスはアドレスタイプに応じて127.0.0.1または::1とする(IPv6対応)
    public class Receiver : IDisposable
    {
        private readonly AddressFamily m_family;

        /// <summary>
        /// Set by StartReceiveMessage. Before that, SourcePort throws, and Stop does not wait for
        /// binding.
        /// </summary>
        private bool m_started;

        private const byte STOPFLAG = 0x01;

        /// <summary>
        /// Created on the receive task and shared with Stop, which sends through it, and with
        /// Dispose, which closes it.
        /// </summary>
        private UdpClient m_udpClient;

        /// <summary>
        /// Holds the requested port until Bind, then the bound one. If the constructor is given 0
        /// and the system assigns, say, 50123, this changes from 0 to 50123.
        /// </summary>
        private int m_srcPort;

        /// <summary>
        /// ポート番号が0(指定なし)の時はBind後に割り当てられたポート番号が返る
        /// </summary>
        public int SourcePort 
        {
            get
            {
                if (!m_started)
                {
                    throw new InvalidOperationException("StartReceiveMessage not called.");
                }

                // A nonzero port from the constructor returns at once, even before the socket is
                // bound.
                while (m_srcPort == 0)
                {
                    Thread.Sleep(100);
                }

                return m_srcPort;
            }
        }

        /// <summary>
        /// 受信ソケットを開くために必要な情報を受け取りインスタンスを初期化
        /// </summary>
        /// <param name="i_srcPort">受信側のポート番号</param>
        /// <param name="i_family">アドレスタイプ</param>
        public Receiver(int i_srcPort, AddressFamily i_family = AddressFamily.InterNetwork)
        {
            m_family = i_family;

            m_srcPort = i_srcPort;
        }

        /// <summary>
        /// UDPの受信を開始
        /// </summary>
        /// <param name="callback">受信に成功したらコールバックで通知</param>
        /// <returns></returns>
        public Task<bool> StartReceiveMessage(Action<IPAddress, byte[]> callback)
        {
            m_started = true;

            // The task completes with true once the loop has seen the stop datagram.
            return Task.Run(() => ReceiveMessage(callback));
        }

        /// <summary>
        /// 受信処理が終了したらコネクションをClose
        /// </summary>
        /// <returns>成功 true</returns>
        /// <param name="callback">受信に成功したらコールバックで通知</param>
        private bool ReceiveMessage(Action<IPAddress, byte[]> callback)
        {
            using (UdpClient udpClient = m_udpClient = new UdpClient(m_family))
            {
                m_udpClient.ExclusiveAddressUse = false;
                // Address reuse lets this socket share its port with other sockets that set the
                // same option, as Sender does.
                m_udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                m_udpClient.Client.Bind(new IPEndPoint(GetBindAddress(), m_srcPort));
                // This write releases the wait in SourcePort when port 0 was requested.
                m_srcPort = ((IPEndPoint)m_udpClient.Client.LocalEndPoint).Port;

                while (true)
                {
                    // A SocketException during one receive is swallowed, and the loop goes on
                    // receiving.
                    try
                    {
                        // Receive overwrites this endpoint with the sender's address and port.
                        var remoteEndPoint = new IPEndPoint(GetBindAddress(), 0);

                        var msg = m_udpClient.Receive(ref remoteEndPoint);

                        // A datagram is treated as the stop signal only when both conditions hold.
                        // A remote datagram starting with 0x01 is still passed to the callback.
                        if (IPAddress.IsLoopback(remoteEndPoint.Address) && msg[0] == STOPFLAG)
                        {
                            break;
                        }

                        // The callback runs on the receive task, so the next datagram is not read
                        // until it returns.
                        callback?.Invoke(remoteEndPoint.Address, msg);
                    }
                    catch (SocketException)
                    {
                    }
                }
            }

            Dispose();

            return true;
        }

        /// <summary>
        /// 受信スレッドの終了処理
        /// </summary>
        public void Stop()
        {
            // Sends the stop datagram to the bound port over loopback, ::1 for IPv6. Once
            // StartReceiveMessage has run, this waits in 100 ms steps until the socket is bound.
            while (m_started && (m_udpClient == null || !m_udpClient.Client.IsBound))
            {
                Thread.Sleep(100);
            }
            // The destination port comes from SourcePort, which throws if StartReceiveMessage was
            // never called.
            m_udpClient.Send(new byte[] { STOPFLAG }, 1, new IPEndPoint(GetLoopBack(), SourcePort));
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_udpClient?.Close();
            }
        }

        /// <summary>
        /// リソースを破棄します。
        /// </summary>
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に入力します。
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// アドレスタイプに対応したループバックアドレスを返します
        /// </summary>
        /// <returns>loopbackアドレス</returns>
        private IPAddress GetLoopBack()
        {
            if (m_family == AddressFamily.InterNetworkV6)
            {
                return IPAddress.IPv6Loopback;
            }

            return IPAddress.Loopback;
        }

        /// <summary>
        /// アドレスタイプに対応したアドレスを返します
        /// </summary>
        /// <returns>受信を有効にするアドレス</returns>
        private IPAddress GetBindAddress()
        {
            // The any-address accepts datagrams arriving on every local interface.
            if (m_family == AddressFamily.InterNetworkV6)
            {
                return IPAddress.IPv6Any;
            }

            return IPAddress.Any;
        }
    }
}
