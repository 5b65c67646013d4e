using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Selnevel.PelneNex.Protocol.Snmp.Communication {
    /// <summary>
    /// 応答が返ってくるユニキャストを行う
    /// </summary>
    public class Unicast {

        /// <summary>
        /// 送信して最初の応答を返却する
        /// </summary>
        /// <param name="i_srcPort">送信元のポート番号</param>
        /// <param name="i_dstPort">送信先のポート番号</param>
        /// <param name="i_dstIpAddress">送信先のIPアドレス</param>
        /// <param name="i_message">送信電文</param>
        /// <param name="i_timeoutMillisec">1回の送信で応答を待つ時間[Ms]</param>
        /// <param name="i_maxRetry">応答がない場合の再送回数</param>
        /// <returns>受信データ（応答なしは null）</returns>
        public byte[] SendMessage( int i_srcPort, int i_dstPort, IPAddress i_dstIpAddress, byte[] i_message, int i_timeoutMillisec, int i_maxRetry ) {
            if ( i_dstIpAddress == null )
                throw new ArgumentNullException();
            if ( i_message == null )
                throw new ArgumentNullException();

            using( var client = new UdpClient( i_srcPort, i_dstIpAddress.AddressFamily ) ) {
                var endPoint = new IPEndPoint( i_dstIpAddress, i_dstPort );
                client.Client.ReceiveTimeout = i_timeoutMillisec;

                // The first send plus i_maxRetry resends, each waiting the full timeout.
                for( int attempt = 0; attempt <= i_maxRetry; attempt++ ) {
                    client.Send( i_message, i_message.Length, endPoint );
                    try {
                        var receivePoint = new IPEndPoint( IPAddress.Any, 0 );
                        return client.Receive( ref receivePoint );
                    }
                    catch( SocketException ) {
                        // Timed out (or the port was unreachable): send again.
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 送信して最初の応答を非同期に返却する
        /// </summary>
        public async Task<byte[]> SendMessageAsync( int i_srcPort, int i_dstPort, IPAddress i_dstIpAddress, byte[] i_message, int i_timeoutMillisec, int i_maxRetry ) {
            if ( i_dstIpAddress == null )
                throw new ArgumentNullException();
            if ( i_message == null )
                throw new ArgumentNullException();

            using( var client = new UdpClient( i_srcPort, i_dstIpAddress.AddressFamily ) ) {
                var endPoint = new IPEndPoint( i_dstIpAddress, i_dstPort );
                Task<UdpReceiveResult> receive = null;

                for( int attempt = 0; attempt <= i_maxRetry; attempt++ ) {
                    await client.SendAsync( i_message, i_message.Length, endPoint );
                    try {
                        // A receive still pending from an earlier attempt keeps waiting, so a
                        // late reply to it is taken as well.
                        if( receive == null )
                            receive = client.ReceiveAsync();
                        if( await Task.WhenAny( receive, Task.Delay( i_timeoutMillisec ) ) == receive )
                            return ( await receive ).Buffer;
                    }
                    catch( SocketException ) {
                        receive = null;
                    }
                }
            }

            return null;
        }
    }
}
