/*
 * Sends one UDP datagram from a bound local port to a given address and port, waits a fixed time,
 * and collects the replies as pairs of sender address and payload. The plain SendMessage reads
 * everything queued in the socket after the wait. The callback overload also starts an
 * asynchronous receive chain, asyncReceive, which keeps re-arming itself and stores each datagram
 * in the instance list m_receiveData. After the wait it drains the socket into the returned list
 * under the shared lock and disposes the client. It then runs the callback on the thread pool once
 * per stored datagram and blocks until every call has finished.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Selnevel.PelneNex.Protocol.Snmp.Communication {
    /// <summary>
    /// 応答が返ってくるブロードキャストを行う;
    /// </summary>
    public class Broadcast {

        /// <summary>
        /// ブロードキャスト受信コールバック
        /// </summary>
        /// <param name="i_ipAddress">送信先のIPアドレス</param>
        /// <param name="i_receivedBytes">受信したデータ</param>
        public delegate void Callback( System.Net.IPAddress i_ipAddress, byte[] i_receivedBytes );

        /// <summary>
        /// 受信中に送信を待つ同期オブジェクト
        /// </summary>
        static object sync = new object();

        /// <summary>
        /// 受信データを保存する
        /// </summary>
        private List<KeyValuePair<System.Net.IPAddress, byte[]>> m_receiveData = new List<KeyValuePair<System.Net.IPAddress, byte[]>>();

        /// <summary>
        /// 送信し終わったの受信データを返却する
        /// </summary>
        /// <param name="i_srcPort">送信元のポート番号</param>
        /// <param name="i_dstPort">送信先のポート番号</param>
        /// <param name="i_dstGroupAddress">送信先のネットワークアドレス</param>
        /// <param name="i_message">送信電文</param>
        /// <param name="i_timeoutMillisec">タイムアウト時間[Ms]</param>
        /// <returns>応答のあったアドレスと受信データ</returns>
        public List<KeyValuePair<System.Net.IPAddress, byte[]>> SendMessage( int i_srcPort, int i_dstPort, System.Net.IPAddress i_dstGroupAddress, byte[] i_message, int i_timeoutMillisec ) {
            // Both checks run before any socket is created, so a null address or message never
            // binds the port.
            if ( i_dstGroupAddress == null )
                throw new ArgumentNullException();
            if ( i_message == null )
                throw new ArgumentNullException();

            var result = new List<KeyValuePair<System.Net.IPAddress, byte[]>>();

            // Binding the client to i_srcPort means replies sent back to that port are read from
            // this same socket. The address family follows the destination, so the socket matches
            // an IPv4 or IPv6 target.
            using(var client = new UdpClient( i_srcPort, i_dstGroupAddress.AddressFamily ) ) {
                var endPoint = new IPEndPoint(i_dstGroupAddress, i_dstPort);
                client.Send( i_message, i_message.Length, endPoint );

                // Replies are not read as they arrive; the thread blocks for the whole timeout, so
                // with 500 the call takes at least 500 ms. A value of -1 blocks forever, and other
                // negative values make Thread.Sleep throw.
                System.Threading.Thread.Sleep( i_timeoutMillisec );

                var receivePoint = new IPEndPoint(IPAddress.Any, i_srcPort);
                // Available is the number of bytes queued, so the loop ends as soon as the queue
                // is empty. A reply arriving after this point is not returned.
                while( client.Available > 0 ) {
                    receivePoint.Address = IPAddress.Any;
                    // Receive fills receivePoint with the sender, which becomes the key of the
                    // entry; several replies from one host give several entries.
                    var data = client.Receive( ref receivePoint );

                    if( data != null && receivePoint.Address != null )
                        result.Add( new KeyValuePair<IPAddress, byte[]>( receivePoint.Address, data ) );
                }
            }

            return result;
        }

        /// <summary>
        /// 非同期受信コールバック
        /// </summary>
        /// <param name="i_result"></param>
        private void asyncReceive( System.IAsyncResult i_result ) {
            // Completion handler for BeginReceive; AsyncState is the pair of client and endpoint
            // that the callback overload set up. It finishes the pending read, starts the next
            // read with the same state so the chain continues, and appends the datagram to
            // m_receiveData. The work runs under the static sync lock, so it cannot interleave
            // with the final drain. Any exception is swallowed and ends the chain, including those
            // raised after the using block has disposed the client.
            try {
                var client = ((KeyValuePair<UdpClient, IPEndPoint>)i_result.AsyncState).Key;
                var receivePoint = ((KeyValuePair<UdpClient, IPEndPoint>)i_result.AsyncState).Value;
                if( client == null ) {
                    //一種の閉塞
                    return;
                }

                lock( sync ) {
                    if( client != null ) {
                        var data = client.EndReceive( i_result, ref receivePoint );

                        // Re-arming before storing keeps a read pending at all times. Empty
                        // payloads are received but not stored.
                        client.BeginReceive( new AsyncCallback( this.asyncReceive ), i_result.AsyncState );

                        if( data != null && data.Length > 0 && receivePoint.Address != null )
                            this.m_receiveData.Add( new KeyValuePair<System.Net.IPAddress, byte[]>( receivePoint.Address, data ) );
                    }
                }
            }
            catch {
            }
        }

        /// <summary>
        /// 送信し終わったの受信データを返却（データが届くごとにコールバックメソッドに引数データを渡しながら動く）
        /// </summary>
        /// <param name="i_srcPort">送信元のポート番号</param>
        /// <param name="i_dstPort">送信先のポート番号</param>
        /// <param name="i_dstGroupAddress">送信先のネットワークアドレス</param>
        /// <param name="i_message">送信電文</param>
        /// <param name="i_timeoutMillisec">タイムアウト時間[Ms]</param>
        /// <returns>応答のあったアドレスと受信データ</returns>
        public List<KeyValuePair<System.Net.IPAddress, byte[]>> SendMessage( int i_srcPort, int i_dstPort, System.Net.IPAddress i_dstGroupAddress, byte[] i_message, int i_timeoutMillisec, Broadcast.Callback i_callback ) {

            // Unlike the other overload, this one also rejects a null callback up front.
            if ( i_dstGroupAddress == null )
                throw new ArgumentNullException();
            if ( i_message == null )
                throw new ArgumentNullException();
            if ( i_callback == null )
                throw new ArgumentNullException();

            var result = new List<KeyValuePair<System.Net.IPAddress, byte[]>>();

            var endPoint = new IPEndPoint(i_dstGroupAddress, i_dstPort);

            //ブロードキャスト
            using ( var client = new UdpClient( i_srcPort, i_dstGroupAddress.AddressFamily ) ) {
                var localEndPoint = new IPEndPoint(IPAddress.Any, i_srcPort);
                var info = new KeyValuePair<UdpClient, IPEndPoint>( client, localEndPoint );

                // m_receiveData belongs to the instance and is emptied at the start of each call,
                // so it holds this call's asynchronous replies. The sync lock, by contrast, is
                // static and shared by every instance.
                this.m_receiveData.Clear();

                //送信
                client.Send( i_message, i_message.Length, endPoint );

                //非同期受信準備
                client.BeginReceive( new System.AsyncCallback( this.asyncReceive ), info );

                //待機
                System.Threading.Thread.Sleep( i_timeoutMillisec );

                //非同期受信による受信データの書き込みを抑止する
                lock( sync ) {

                    //残存受信データを戻り値に書き込む
                    var anyAddress = new IPEndPoint( System.Net.IPAddress.Any, i_srcPort );
                    // Holding the lock keeps asyncReceive from appending while this loop runs.
                    // Datagrams still queued in the socket go to the returned list. Those already
                    // taken by the asynchronous chain stay in m_receiveData and reach only the
                    // callback.
                    while( client.Available > 0 ) {
                        anyAddress.Address = IPAddress.Any;
                        var receive = client.Receive( ref anyAddress );
                        if( receive != null && anyAddress.Address != null )
                            result.Add( new KeyValuePair<System.Net.IPAddress, byte[]>( anyAddress.Address, receive ) );
                    }

                }

            }
            

            //受信データを引数にしてコールバック関数を呼び続ける
            if( i_callback != null ) {
                // Each stored reply is handed to the callback on a thread-pool thread, so the
                // calls may overlap and finish in any order. proc counts outstanding calls, and
                // the call that brings it to zero sets the event. With 3 replies proc goes 3, 2,
                // 1, 0 and the last finisher signals. With none, proc is 0 and the wait is
                // skipped, since nothing would ever set the event.
                using ( var resetEvent = new ManualResetEvent(false) ) {
                    int proc = this.m_receiveData.Count;
                    foreach ( var receive in this.m_receiveData ) {
                        ThreadPool.QueueUserWorkItem( ( e ) => {
                            i_callback( receive.Key, receive.Value );
                            if ( Interlocked.Decrement( ref proc ) == 0 )
                                resetEvent.Set();
                        } );
                    }
                    if ( proc > 0 )
                        resetEvent.WaitOne();
                    return result;
                }
            }
            else
                return result;
        }
    }
}
