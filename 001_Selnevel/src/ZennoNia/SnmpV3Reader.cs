/*
 * Reads one value from a network device over SNMPv3 and turns it into text, and supplies the SNMP
 * support types that this reading builds on. Snmp.getSnmpV3 resolves the target address and copies
 * the user name, algorithms and passwords from an SnmpConfig into SnmpV3Parameters. It then runs
 * unicast engine ID discovery and stores the discovered engine ID in SnmpV3Preferences, and only
 * after that does it issue a GET through SnmpV3Requester. The first returned varbind whose runtime
 * type name it recognises is formatted as a string and wrapped in an SnmpResult, and failures come
 * back as an SnmpResult with success false instead of as a thrown exception. AbstractSnmp gives
 * subclasses unicast and broadcast helpers that serialise an ISnmpMessage, send it to port 161 and
 * parse the replies with SnmpMessageFactory, while SnmpSetRequest checks a typed value and wraps
 * it as a varbind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Selnevel.PelneNex.Protocol.Snmp;
using Selnevel.PelneNex.Protocol.Snmp.Message;
using Selnevel.PelneNex.Protocol.Snmp.Message.Factory;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.PelneNex.Protocol.Snmp.Communication;
namespace ZennoNia
{
    /// <summary>
    /// Dotted-decimal OID strings in the form getSnmpV3 takes as its oid argument. They are public
    /// static fields rather than constants, so any code can reassign them at run time.
    /// </summary>
    class MyOids
    {
        /// <summary>
        /// Each string is passed as it stands to SnmpV3Requester.Get, with no trailing dot and no
        /// leading dot.
        /// </summary>
        public static string Model = "1.3.6.1.2.1.1.1.0";
        public static string Serial = "1.3.6.1.4.1.1602.1.2.1.4.0";
        public static string Firmware = "1.3.6.1.4.1.1602.1.1.1.4.0";

        public static string Hostname = "1.3.6.1.4.1.1602.1.3.3.1.1.5.1.2.1";
        public static string Domain = "1.3.6.1.4.1.1602.1.3.3.1.12.3.1.3.1";

        public static string IP = "1.3.6.1.4.1.1602.1.3.3.1.2.1.1.2.1";
        public static string Subnetmask = "1.3.6.1.4.1.1602.1.3.3.1.2.1.1.3.1";
        public static string Gateway = "1.3.6.1.2.1.4.21.1.7.0.0.0.0";
        public static string DNS1 = "1.3.6.1.4.1.1602.1.3.3.1.12.2.1.3.1";
        public static string DNS2 = "1.3.6.1.4.1.1602.1.3.3.1.12.2.1.3.2";
        public static string DHCP = "1.3.6.1.4.1.1602.1.3.3.1.10.1.1.1.1";
        public static string AutoIP = "1.3.6.1.4.1.1602.1.3.3.1.17.1.1.10.1";

        public static string SysMgrName = "1.3.6.1.4.1.1602.1.2.2.1.0";
    }
    /// <summary>
    /// Plain holder that pairs an OID string with a community string and an optional value. It does
    /// no validation and no formatting of its own.
    /// </summary>
    public class SnmpRequest
    {
        public SnmpRequest(string oid, string community, string value)
        {
            this.oid = oid;
            this.community =community;
            this.value = value;
        }
        /// <summary>
        /// This overload leaves value null, so code that reads value must handle the two-argument
        /// form.
        /// </summary>
        public SnmpRequest(string oid, string community)
        {
            this.oid = oid;
            this.community = community;
        }
        public string oid { get; set; }
        public string community { get; set; }
        public string value { get; set; }
    }
    /// <summary>
    /// getSnmpV3 reads User, AuthenticationAlgo, AuthenticationSecretPW, PrivacyAlgo and
    /// PrivacySecretPW from this object and hands each one to SnmpV3Parameters. A null SnmpConfig
    /// makes the first property read throw, and getSnmpV3 catches that and reports a failure.
    /// </summary>
    public class SnmpConfig
    {
        public int Version { get; set; }
        public string Community { get; set; }

        public string User { get; set; }
        public SnmpV3Parameters.AuthenticationHashAlgorithm AuthenticationAlgo { get; set; }
        /// <summary>
        /// The two passwords are public fields, not properties, so they do not show up in code that
        /// reflects over properties only.
        /// </summary>
        public string AuthenticationSecretPW;
        public SnmpV3Parameters.PrivacyAlgorithm PrivacyAlgo { get; set; }
        public string PrivacySecretPW;
    }
    /// <summary>
    /// Entry point for a single SNMPv3 GET. Each call builds its own parameters, preferences and
    /// requester, so calls share no state through this class.
    /// </summary>
    public class Snmp
    {
        /// <summary>
        /// Result of one GET. getSnmpV3 sets only success and value, so snmpVersion and errorDetail
        /// stay null, and on failure the error text is carried in value.
        /// </summary>
        public class SnmpResult
        {
            public bool success;
            public string value;

            public string snmpVersion;
            public string errorDetail;
        }
        /// <summary>
        /// Returns as soon as it meets the first varbind it can format, so for a one-OID request it
        /// yields at most one value. Every path sits inside the try block, so a DNS failure, a null
        /// config or an exception from the requester becomes a failed SnmpResult.
        /// </summary>
        public SnmpResult getSnmpV3(string address, string oid, SnmpConfig snmpConfig )
        {
            try
            {
                IPAddress dstIpAddress;

                // An IP literal is used directly. Anything else goes to a DNS lookup and the first
                // address in the list is taken, so for a name with several addresses only that one
                // is ever queried, and a name with no addresses throws inside the try.
                if(!System.Net.IPAddress.TryParse(address, out dstIpAddress))
                 dstIpAddress= Dns.GetHostEntry(address).AddressList[0];

                // The privacy and authentication settings must be in the parameters before the
                // requester is built at the requester construction step, because the requester
                // receives this object there.
                SnmpV3Parameters v3_param = new SnmpV3Parameters();
                SnmpV3Preferences v3_pref = new SnmpV3Preferences();
                v3_param.SetPrivacyAlgorithm(snmpConfig.PrivacyAlgo);
                v3_param.SetAuthenticationHashAlgorithm(snmpConfig.AuthenticationAlgo);
                v3_param.SetUserName(snmpConfig.User);
                v3_param.SetAuthenticalPassword(snmpConfig.AuthenticationSecretPW);
                v3_param.SetPrivacyPassword(snmpConfig.PrivacySecretPW);
                // The value is in milliseconds, the same unit as the 3000 passed to discovery
                // below, so each step waits up to three seconds.
                v3_param.Timeout = 3000;
                // An empty context name selects the agent's default context.
                v3_param.SetContextName("");

                SnmpV3UsmCommonParameters parameter;
                // Engine discovery has to run before the request, because its engine ID is copied
                // into the preferences the requester is built with. It is not retried. When
                // discovery fails, no request is sent.
                bool discovered = SnmpV3Usm.EngineIdDiscovery_Unicast(dstIpAddress, 3000, 0, out parameter);
                // Discovery failure returns before any GET is built, and the result carries only
                // the address and a fixed message in value.
                if (!discovered)
                {
                    var ret_fail =  new SnmpResult();
                    ret_fail.success = false;
                    ret_fail.value = address + ": SNMPv3 Discovery failed. Unable to continue...";
                    return ret_fail;
                }

                // This copy is what ties the GET to the discovered engine. Building the requester
                // before this line would leave EngineID unset in the preferences it receives.
                v3_pref.EngineID = parameter.EngineId;

                SnmpV3Requester requester = new SnmpV3Requester(v3_param, v3_pref);
                string[] oids = { oid };
                // A single-element OID array is sent, so the loop below normally sees one varbind.
                // If Get returns null, the foreach throws and the catch turns that into a failure
                // result.
                AbstractVarBind[] varBinds = requester.Get(dstIpAddress, oids);
                // Formatting is chosen by the varbind's runtime class name, so a subclass with a
                // different name falls to the default case even if it carries the same kind of
                // data.
                foreach (var item in varBinds)
                {
                    string type = item.GetType().Name;
                    // Debug trace of the type name and the OID rebuilt from its arcs, for example
                    // "Integer / 1.3.6.1.2.1.1.1.0". It does not affect the result.
                    System.Console.WriteLine(type  + " / " + string.Join(".", item.Oid.Select(p => p.ToString()).ToArray()));
                    switch (type)
                    {
                        case "OctetString":
                            {
                                // The raw bytes are decoded as UTF-8. Bytes that are not valid
                                // UTF-8 become replacement characters instead of throwing.
                                string rtnVal = System.Text.Encoding.UTF8.GetString((byte[])item.ValueObject);
                                // For this one OID the UTF-8 text is thrown away and the bytes are
                                // hex-encoded instead. For example, bytes 0x00 0x1A 0xFF give
                                // "001AFF", two uppercase digits per byte with no separator.
                                if (oid == "1.3.6.1.2.1.2.2.1.6.1")
                                {
                                    rtnVal = string.Concat(Array.ConvertAll((byte[])item.ValueObject, x => x.ToString("X2")));
                                }
                                return new SnmpResult { success = true, value = rtnVal };
                            }
                        case "IpAddress":
                            {
                                IPAddress ip = new IPAddress((byte[])item.ValueObject);
                                System.Console.WriteLine(ip.ToString());
                                return new SnmpResult { success = true, value = ip.ToString() };
                            }
                        case "TimeTicks":
                            {
                                // TimeTicks count hundredths of a second, and integer division
                                // drops the remainder. For example, 360050 becomes 3600 seconds
                                // and then "01:00:00". The largest uint divided by 100 is about
                                // 42.9 million, so the int cast below cannot overflow.
                                uint value = (uint)item.ValueObject / 100;
                                System.TimeSpan t = new TimeSpan(0, 0, (int)value);

                                System.Console.WriteLine(t);

                                // TimeSpan text adds a day part once the value reaches a day, so
                                // 8640000 ticks give 86400 seconds and then "1.00:00:00".
                                return new SnmpResult { success = true, value = t.ToString() };
                            }
                        // These numeric and marker types are returned through their own ToString
                        // output with no unit conversion.
                        case "Integer":
                        case "Gauge32":
                        case "EndOfMibView":
                        case "Counter32":
                        case "Counter64":
                            {
                                var rtnVal = item.ValueObject.ToString();
                                return new SnmpResult { success = true, value = rtnVal };
                            }
                        // An unrecognised type does not end the method. The loop goes on to the
                        // next varbind, and if none match, control reaches the final "Error"
                        // result.
                        default: break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message is appended straight after "failed." with no space, and
                // the stack trace is not kept.
                return new SnmpResult { success = false, value = address + ": SNMPv3 failed." + ex.Message };
            }

            // Reached when Get returns an empty array or when no varbind has a handled type name.
            return new SnmpResult { success = false, value = "Error" };

        }


    }
}



namespace Selnevel.PelneNex.Protocol.Snmp
{
    #region >> ■■■■SnmpGetResponse ■■■■
    /// <summary>
    /// SnmpGetResponse
    /// </summary>
    public class SnmpGetResponse
    {
        #region >> □□□□Field □□□□

        /// <summary>
        /// The address the reply came from, as the internal constructor received it.
        /// </summary>
        private IPAddress m_responseSource;

        private Constants.SnmpErrorStatus m_errorStatus;

        /// <summary>
        /// Taken from the response as given. This class does not check it against the length of the
        /// varbind list.
        /// </summary>
        private int m_errorIndex;

        private List<SnmpVarBind> m_varBindList;

        #endregion

        #region >> □□□□Property □□□□
        public IPAddress ResponseSource
        {
            get
            {
                return m_responseSource;
            }
        }
        public Constants.SnmpErrorStatus ErrorStatus
        {
            get
            {
                return m_errorStatus;
            }
        }
        public int ErrorIndex
        {
            get
            {
                return m_errorIndex;
            }
        }
        /// <summary>
        /// Each read builds a new read-only wrapper over the same internal list. Callers cannot add
        /// or remove items, but they do see the same varbind objects.
        /// </summary>
        public IList<SnmpVarBind> VarBindList
        {
            get
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<SnmpVarBind>(this.m_varBindList);
            }
        }

        #endregion

        #region >> □□□□Constructor □□□□

        /// <summary>
        /// Internal, so only code in the same assembly creates responses. A null list makes the
        /// List copy constructor throw ArgumentNullException.
        /// </summary>
        internal SnmpGetResponse(IPAddress i_responseSource, Constants.SnmpErrorStatus i_errorStatus, int i_errorIndex, List<SnmpVarBind> i_varBindList)
        {
            this.m_responseSource = i_responseSource;
            this.m_errorStatus = i_errorStatus;
            this.m_errorIndex = i_errorIndex;
            // The list is copied, so later changes to the caller's list do not reach this
            // response. The varbind objects themselves are still shared.
            this.m_varBindList = new List<SnmpVarBind>(i_varBindList);
        }

        #endregion
    }
    #endregion

    #region >> ■■■■AbstractSnmp ■■■■
    /// <summary>
    /// SNMP機能の基本クラス
    /// </summary>
    public abstract class AbstractSnmp
    {
        #region >> □□□□Field □□□□

        /// <summary>
        /// コールバック用待避
        /// </summary>
        protected BroadcastCallback m_internalCallback;

        #endregion

        #region >> □□□□Method □□□□
        /// <summary>
        /// SNMPメッセージをユニキャストする
        /// </summary>
        /// <param name="i_dstIpAddress">送信先のIPアドレス</param>
        /// <param name="i_message">ユニキャストするSNMPメッセージ</param>
        /// <returns>受信SNMPメッセージ</returns>
        protected ISnmpMessage sendUnicast(IPAddress i_dstIpAddress, ISnmpMessage i_message, int i_timeoutMillisec, int i_maxRetry)
        {
            // 引数チェック
            if (i_dstIpAddress == null)
            {
                // The two null checks and the retry check throw before anything is serialised or
                // sent. The timeout is not checked here and is passed on unchanged.
                throw new ArgumentNullException();
            }
            if (i_message == null)
            {
                throw new ArgumentNullException();
            }
            if (i_maxRetry < 0)
            {
                // Zero retries is allowed and means a single attempt. Only negative values are
                // rejected.
                throw new ArgumentOutOfRangeException();
            }

            // バイト配列に変換
            byte[] sendBytes = i_message.ToByteArray();

            // 送信
            try
            {
                // Source port DEFAULT_SOURCE_PORT (0) lets the system choose a local port, and the
                // destination is SNMP_PORT (161).
                Unicast unicast = new Unicast();
                byte[] receivedBytes = unicast.SendMessage(Constants.DEFAULT_SOURCE_PORT, Constants.SNMP_PORT, i_dstIpAddress, sendBytes, i_timeoutMillisec, i_maxRetry);

                // No reply and an empty reply both come back as null, so callers must treat null
                // as a timeout or no answer.
                if (receivedBytes == null)
                {
                    return null;
                }
                if (receivedBytes.Length == 0)
                {
                    return null;
                }

                // A factory is created per call. Parsing happens inside the try, so malformed
                // bytes also become null instead of an exception.
                ISnmpMessageFactory factry = new SnmpMessageFactory();
                return factry.Create(receivedBytes);
            }
            catch
            {
                // Every exception from sending or parsing is turned into null here. Callers
                // therefore cannot tell a network error from an unparsable reply. Serialisation
                // happens before the try, so its exceptions still reach the caller.
                return null;
            }
        }

        /// <summary>
        /// SNMPメッセージをブロードキャストする
        /// </summary>
        /// <param name="i_dstGroupAddress">送信先のIPアドレス</param>
        /// <param name="i_message">送信SNMPメッセージ</param>
        /// <returns>受信SNMPメッセージ受信した送信先リスト</returns>
        protected List<KeyValuePair<IPAddress, ISnmpMessage>> sendBroadcast(IPAddress i_dstGroupAddress, ISnmpMessage i_message, int i_timeoutMillisec)
        {
            // 引数チェック
            if (i_dstGroupAddress == null)
            {
                throw new ArgumentNullException();
            }
            if (i_message == null)
            {
                throw new ArgumentNullException();
            }



            // 送信
            List<KeyValuePair<IPAddress, ISnmpMessage>> response = new List<KeyValuePair<IPAddress, ISnmpMessage>>();
            // Unlike the unicast helper, there is no retry count here. The timeout is passed to
            // Broadcast as the only limit on how long replies are collected.
            byte[] sendBytes = i_message.ToByteArray();
            Broadcast broadcast = new Broadcast();
            List<KeyValuePair<IPAddress, byte[]>> receivedBytes;
            try
            {
                receivedBytes = broadcast.SendMessage(Constants.DEFAULT_SOURCE_PORT, Constants.SNMP_PORT, i_dstGroupAddress, sendBytes, i_timeoutMillisec);
            }
            catch
            {
                // A failed send is treated like a broadcast that got no answers, so the method
                // returns an empty list instead of throwing.
                receivedBytes = new List<KeyValuePair<IPAddress, byte[]>>();
            }
            ISnmpMessageFactory factry = new SnmpMessageFactory();
            // Each reply is parsed on its own. A bad reply is skipped, and the good ones keep the
            // order in which Broadcast returned them, each paired with its sender address.
            foreach (KeyValuePair<IPAddress, byte[]> element in receivedBytes)
            {
                try
                {
                    // データなし（ IndexOutOfRange または ArgumentOutOfRange があるため 念のため除外 ）
                    if ((element.Value == null) || (element.Value.Length == 0)) continue;

                    ISnmpMessage message = factry.Create(element.Value);
                    response.Add(new KeyValuePair<IPAddress, ISnmpMessage>(element.Key, message));
                }
                catch
                {
                    // 他のGetレスポンスを破棄してしまわないように続きから読む
                }
            }

            // The list is never null. It may be empty when the send failed or when no reply could
            // be parsed.
            return response;
        }

        /// <summary>
        /// SNMPメッセージをブロードキャストする
        /// </summary>
        /// <param name="i_dstGroupAddress">送信先のIPアドレス</param>
        /// <param name="i_message">送信SNMPメッセージ</param>
        /// <param name="i_callback">受信コールバック</param>
        /// <returns>受信SNMPメッセージ受信した送信先リスト</returns>
        protected List<KeyValuePair<IPAddress, ISnmpMessage>> sendBroadcast(IPAddress i_dstGroupAddress, ISnmpMessage i_message, int i_timeoutMillisec, BroadcastCallback i_callback)
        {
            // 引数チェック
            if (i_dstGroupAddress == null)
            {
                throw new ArgumentNullException();
            }
            if (i_message == null)
            {
                throw new ArgumentNullException();
            }
            if (i_callback == null)
            {
                throw new ArgumentNullException();
            }

            // 送信
            this.m_internalCallback = i_callback;

            // The callback must be stored in m_internalCallback before SendMessage runs, because
            // broadcastCallback reads it from there for each reply that Broadcast passes to it.
            List<KeyValuePair<IPAddress, ISnmpMessage>> response = new List<KeyValuePair<IPAddress, ISnmpMessage>>();
            byte[] sendBytes = i_message.ToByteArray();
            Broadcast broadcast = new Broadcast();
            List<KeyValuePair<IPAddress, byte[]>> receivedBytes;
            try
            {
                // Broadcast is given the private broadcastCallback method, not the caller's
                // delegate. That method parses the raw bytes first and then forwards an
                // ISnmpMessage.
                receivedBytes = broadcast.SendMessage(Constants.DEFAULT_SOURCE_PORT, Constants.SNMP_PORT, i_dstGroupAddress, sendBytes, i_timeoutMillisec, new Broadcast.Callback(this.broadcastCallback));
            }
            catch
            {
                // As in the other overload, a send failure gives an empty result list. The
                // callback stays set to the caller's delegate afterwards.
                receivedBytes = new List<KeyValuePair<IPAddress, byte[]>>();
            }
            ISnmpMessageFactory factry = new SnmpMessageFactory();
            foreach (KeyValuePair<IPAddress, byte[]> element in receivedBytes)
            {
                try
                {
                    // データなし（ IndexOutOfRange または ArgumentOutOfRange があるため 念のため除外 ）
                    if ((element.Value == null) || (element.Value.Length == 0)) continue;

                    ISnmpMessage message = factry.Create(element.Value);
                    response.Add(new KeyValuePair<IPAddress, ISnmpMessage>(element.Key, message));
                }
                catch
                {
                    // 他のGetレスポンスを破棄してしまわないように続きから読む
                }
            }

            // Whatever Broadcast returned is also parsed and returned here, independent of what
            // was delivered through the callback.
            return response;
        }

        /// <summary>
        /// Adapts Broadcast's raw-byte callback to BroadcastCallback. It reads m_internalCallback,
        /// which is shared instance state, so a later callback broadcast on the same instance
        /// replaces the target.
        /// </summary>
        private void broadcastCallback(IPAddress i_ipAddress, byte[] i_receivedBytes)
        {
            // null check
            if ((i_receivedBytes == null) || (this.m_internalCallback == null))
            {
                // Without a stored callback there is nowhere to forward a reply, so the bytes are
                // dropped without being parsed.
                return;
            }

            // A new factory is built for each reply, so no parser state carries over from one
            // sender to the next.
            ISnmpMessageFactory factry = new SnmpMessageFactory();

            try
            {
                // データなし（ IndexOutOfRange または ArgumentOutOfRange があるため 念のため除外 ）
                if ((i_receivedBytes == null) || (i_receivedBytes.Length == 0)) return;

                // Creating the message inside the try means one malformed reply is dropped, and
                // Broadcast can keep delivering replies from other senders.
                ISnmpMessage message = factry.Create(i_receivedBytes);
                // Any exception thrown by the caller's callback is also swallowed by the catch
                // below, so it never reaches Broadcast or the caller.
                this.m_internalCallback(i_ipAddress, message);
            }
            catch
            {
                // 他のGetレスポンスを破棄してしまわないように続きから読む
            }
        }

        #endregion

        #region >> ◆◆◆◆Delegate宣言 ◆◆◆◆
        /// <summary>
        /// ブロードキャスト拡張用のコールバックメソッド
        /// </summary>
        /// <param name="i_ipAddress">送信元IPアドレス</param>
        /// <param name="i_snmpMessage">受信SNMPメッセージ</param>
        protected delegate void BroadcastCallback(IPAddress i_ipAddress, ISnmpMessage i_snmpMessage);
        #endregion
    }
    #endregion

    #region >> ■■■■SnmpSetRequest ■■■■
    /// <summary>
    /// SNMPセットリクエストを定義するクラス。
    /// </summary>
    public class SnmpSetRequest
    {
        #region >> ●VariableBindデフォルト設定 ●
        /// <summary>
        /// VariableBindタイプを定義します。
        /// </summary>
        public enum VarBindType
        {
            /// <summary>
            /// 符号付き整数を定義します。 
            /// </summary>
            INTEGER = 2,
            /// <summary>
            /// OCTET文字列を定義します。 
            /// </summary>
            OCTETSTRING = 4,

            /// <summary>
            /// 値なしを定義します。 
            /// </summary>
            NULL = 5,
            /// <summary>
            /// オブジェクト識別子を定義します。 
            /// </summary>
            OBJECTIDENTIFIRE = 6,
            /// <summary>
            /// IPアドレスを定義します。 
            /// </summary>
            IPADDRESS = 64,
            /// <summary>
            /// 符号なしカウンタ型整数を定義します。 
            /// </summary>
            COUNTER32 = 65,
            /// <summary>
            /// 符号なし整数を定義します。 
            /// </summary>
            GAUGE32 = 66,
            /// <summary>
            /// 符号なし整数を定義します。 
            /// </summary>
            TIMETICKS = 67,
            /// <summary>
            /// 任意のデータを定義します。 
            /// </summary>
            OPAQUE = 68,
            /// <summary>
            /// 64ビット符号なしカウンタ型整数を定義します。 
            /// </summary>
            COUNTER64 = 70,
            /// <summary>
            /// 不正なデータ型を定義します。 
            /// </summary>
            TYPE_INVALID = 0,
            /// <summary>
            /// MIBビューの終端を定義します。 
            /// </summary>
            ENDOFMIBVIEW = 130
        }
        #endregion

        // serialize/deserialize member
        private AbstractVarBind m_varBind;
        /// <summary>
        /// Internal read access to the varbind built in the constructor. It is set once per
        /// instance and has no setter.
        /// </summary>
        internal AbstractVarBind VarBind
        {
            get
            {
                return this.m_varBind;
            }
        }

        /// <summary>
        /// SnmpSetRequest インスタンスを初期化します。 
        /// </summary>
        /// <param name="i_objectIdentifier">オブジェクト識別子を定義します。 </param>
        /// <param name="i_varBindType">VariableBind値のデータ型を定義します。</param>
        /// <param name="i_value">VariableBindのValue値を定義します。 </param>
        public SnmpSetRequest(uint[] i_objectIdentifier, VarBindType i_varBindType, object i_value)
        {
            // Each constructor either builds the varbind or throws, so an instance never exists
            // with m_varBind left null.
            this.m_varBind = createVarBind(i_objectIdentifier, i_varBindType, i_value);
        }

        /// <summary>
        /// SnmpSetRequest インスタンスを初期化します。 
        /// </summary>
        /// <param name="i_objectIdentifier">オブジェクト識別子を定義します。 </param>
        /// <param name="i_stringEncoding">VariableBindのOctet文字列値のエンコード方式を定義します。</param>
        /// <param name="i_octetString">VariableBindのOctet文字列値を定義します。 </param>
        public SnmpSetRequest(uint[] i_objectIdentifier, Encoding i_stringEncoding, string i_octetString)
            : this(i_objectIdentifier, VarBindType.OCTETSTRING, i_stringEncoding.GetBytes(i_octetString))
        {
        }


        /// <summary>
        /// SnmpSetRequest インスタンスを初期化します。 
        /// </summary>
        /// <param name="i_objectIdentifier">オブジェクト識別子を定義します。 </param>
        /// <param name="i_varBindType">VariableBind値のデータ型を定義します。</param>
        /// <param name="i_value">VariableBindのValue値を定義します。 </param>
        public SnmpSetRequest(string i_objectIdentifier, VarBindType i_varBindType, object i_value)
        {
            // A dotted string such as "1.3.6.1.2.1.1.5.0" is converted to a uint array before the
            // varbind is built.
            uint[] oid;
            if (!Utility.StringOidToUintArray(i_objectIdentifier, out oid))
            {
                // Thrown without a message when the string cannot be parsed as an OID. No varbind
                // is created.
                throw new System.ArgumentException();
            }
            this.m_varBind = createVarBind(oid, i_varBindType, i_value);
        }

        /// <summary>
        /// SnmpSetRequest インスタンスを初期化します。 
        /// </summary>
        /// <param name="i_objectIdentifier">オブジェクト識別子を定義します。 </param>
        /// <param name="i_stringEncoding">VariableBindのOctet文字列値のエンコード方式を定義します。</param>
        /// <param name="i_octetString">VariableBindのOctet文字列値を定義します。 </param>
        public SnmpSetRequest(string i_objectIdentifier, Encoding i_stringEncoding, string i_octetString)
            : this(i_objectIdentifier, VarBindType.OCTETSTRING, i_stringEncoding.GetBytes(i_octetString))
        {
        }

        /// <summary>
        /// VarBindオブジェクトを生成する
        /// </summary>
        /// <param name="i_objectIdentifier">オブジェクト識別子</param>
        /// <param name="i_varBindType">VariableBind値のデータ型</param>
        /// <param name="i_value">VariableBindのValue値</param>
        /// <returns>生成したVarBindオブジェクト</returns>
        private AbstractVarBind createVarBind(uint[] i_objectIdentifier, VarBindType i_varBindType, object i_value)
        {
            // null check
            if (i_objectIdentifier == null)
            {
                // Both arguments are checked before the type switch. This also applies to NULL,
                // which ignores the value but still needs a non-null one.
                throw new ArgumentNullException();
            }
            if (i_value == null)
            {
                throw new ArgumentNullException();
            }

            // The type checks use exact boxed types. For example, a boxed long 5L fails the Int32
            // check for INTEGER, and a boxed int fails the UInt32 checks, so callers must box the
            // exact CLR type.
            switch (i_varBindType)
            {
                case VarBindType.INTEGER:
                    if (!(i_value is Int32))
                    {
                        throw new ArgumentException();
                    }
                    // INTEGER accepts only Int32, so values outside the signed 32-bit range cannot
                    // be expressed here.
                    return new Integer(i_objectIdentifier, (Int32)i_value);

                case VarBindType.OCTETSTRING:
                    if (!(i_value is byte[]))
                    {
                        throw new ArgumentException();
                    }
                    // OCTETSTRING takes raw bytes. The string constructors produce them by
                    // encoding the text with the caller's Encoding.
                    return new OctetString(i_objectIdentifier, (byte[])i_value);

                case VarBindType.NULL:
                    // The value passed for NULL is checked for null above but is not used.
                    return new Null(i_objectIdentifier);

                // Accepts the OID value either as a uint array or as a dotted string. Any other
                // type, or a string that cannot be parsed, throws ArgumentException.
                case VarBindType.OBJECTIDENTIFIRE:
                    if (i_value is uint[])
                    {
                        return new ObjectIdentifier(i_objectIdentifier, (uint[])i_value);
                    }
                    else if (i_value is String)
                    {
                        uint[] oid;
                        if (Utility.StringOidToUintArray((String)i_value, out oid))
                        {
                            return new ObjectIdentifier(i_objectIdentifier, oid);
                        }
                        else
                        {
                            throw new ArgumentException();
                        }
                    }
                    else
                    {
                        throw new ArgumentException();
                    }

                case VarBindType.IPADDRESS:
                    if (!(i_value is IPAddress))
                    {
                        throw new ArgumentException();
                    }
                    // The address is stored as the bytes from GetAddressBytes. An IPv4 address
                    // gives 4 bytes and an IPv6 address gives 16, and this code does not check the
                    // length.
                    return new IpAddress(i_objectIdentifier, ((IPAddress)i_value).GetAddressBytes());

                case VarBindType.COUNTER32:
                    if (!(i_value is UInt32))
                    {
                        throw new ArgumentException();
                    }
                    // COUNTER32, GAUGE32 and TIMETICKS all need a boxed UInt32. For TIMETICKS the
                    // number is passed on as given.
                    return new Counter32(i_objectIdentifier, (UInt32)i_value);

                case VarBindType.GAUGE32:
                    if (!(i_value is UInt32))
                    {
                        throw new ArgumentException();
                    }
                    return new Gauge32(i_objectIdentifier, (UInt32)i_value);

                case VarBindType.TIMETICKS:
                    if (!(i_value is UInt32))
                    {
                        throw new ArgumentException();
                    }
                    return new TimeTicks(i_objectIdentifier, (UInt32)i_value);

                case VarBindType.OPAQUE:
                    if (!(i_value is byte[]))
                    {
                        throw new ArgumentException();
                    }
                    // OPAQUE takes raw bytes, like OCTETSTRING, but builds an Opaque varbind.
                    return new Opaque(i_objectIdentifier, (byte[])i_value);

                case VarBindType.COUNTER64:
                    if (!(i_value is UInt64))
                    {
                        throw new ArgumentException();
                    }
                    // COUNTER64 is the only type here that needs a boxed UInt64.
                    return new Counter64(i_objectIdentifier, (UInt64)i_value);

                default:
                    {
                        // TYPE_INVALID, ENDOFMIBVIEW and any value not named in the enum end up
                        // here, so they cannot be used to build a set request.
                        throw new NotSupportedException();
                    }
            }
        }
    }
    #endregion

    #region >> ■■■■Constants ■■■■
    /// <summary>
    /// 定数定義ファイル
    /// </summary>
    public class Constants
    {
        #region >> □□□□Constants □□□□
        /// <summary>
        /// SNMPヘッダサイズを除いたSNMPデータサイズ
        /// </summary>
        public const int DEFAULT_MSG_MAX_SIZE = 484;

        /// <summary>
        /// SNMPユニキャスト通信タイムアウト（ミリ秒）
        /// </summary>
        public const int DEFAULT_TIMEOUT_MILLISEC_UNICAST = 3000;
        /// <summary>
        /// SNMPユニキャスト通信リトライ回数
        /// </summary>
        public const int DEFAULT_RETRY_COUNT_UNICAST = 3;

        /// <summary>
        /// SNMPブロードキャスト通信タイムアウト（ミリ秒）
        /// </summary>
        public const int DEFAULT_TIMEOUT_MILLISEC_BROADCAST = 30000;

        /// <summary>
        /// SNMP送信元ポート（任意送信ポート＝ 0）
        /// </summary>
        public const int DEFAULT_SOURCE_PORT = 0;

        /// <summary>
        /// SNMP送信先ポート（＝ 161）
        /// </summary>
        public const int SNMP_PORT = 161;

        /// <summary>
        /// セキュリティレベルが未定義の場合のエラーstatisticsを示すOID
        /// </summary>
        public const string ERROR_OID_USMSTATSUNSUPPORTEDSECLEVELS = "1.3.6.1.6.3.15.1.1.1.0";

        /// <summary>
        /// メッセージのCreation-timeがローカルの時刻と隔絶した場合のエラーstatisticsを示すOID
        /// </summary>
        public const string ERROR_OID_USMSTATSNOTINTIMEWINDOWS = "1.3.6.1.6.3.15.1.1.2.0";

        /// <summary>
        /// ユーザ名が一致しないエラーstatisticsを示すOID
        /// </summary>
        public const string ERROR_OID_USMSTATSUNKNOWNUSERNAMES = "1.3.6.1.6.3.15.1.1.3.0";

        /// <summary>
        /// EngineIDが一致しないエラーstatisticsを示すOID
        /// </summary>
        public const string ERROR_OID_USMSTATSUNKNOWNENGINEIDS = "1.3.6.1.6.3.15.1.1.4.0";

        /// <summary>
        /// HMAC認証に失敗したエラーstatisticsを示すOID
        /// </summary>
        public const string ERROR_OID_USMSTATSWRONGDIGESTS = "1.3.6.1.6.3.15.1.1.5.0";

        /// <summary>
        /// 暗号化したデータのdecryptionに失敗したエラーstatisticsを示すOID
        /// </summary>
        public const string ERROR_OID_USMSTATSDECRYPTIONERRORS = "1.3.6.1.6.3.15.1.1.6.0";

        /// <summary>
        /// metricsMessageProcessingModel(MPD)のErrorを示すOID
        /// </summary>
        public const string ERROR_OID_SNMPMPDSTATS = "1.3.6.1.6.3.11.2.1";

        /// <summary>
        /// unknownSecurityModels(Counter)のErrorinstanceを示すOID
        /// </summary>
        public const string ERROR_OID_SNMPUNKNOWNSECURITYMODELS = "1.3.6.1.6.3.11.2.1.1.0";

        /// <summary>
        /// invalidMsgs(Counter)のErrorinstanceを示すOID
        /// </summary>
        public const string ERROR_OID_SNMPINVALIDMSGS = "1.3.6.1.6.3.11.2.1.2.0";

        /// <summary>
        /// unknownPDUHandlers(Counter)のErrorinstanceを示すOID
        /// </summary>
        public const string ERROR_OID_SNMPUNKNOWNPDUHANDLERS = "1.3.6.1.6.3.11.2.1.3.0";

        /// <summary>
        /// unavailableContexts(Counter)のErrorinstanceを示すOID
        /// </summary>
        public const string ERROR_OID_SNMPUNAVAILABLECONTEXTS = "1.3.6.1.6.3.12.1.4.0";

        /// <summary>
        /// unknownContexts(Counter)のErrorinstanceを示すOID
        /// </summary>
        public const string ERROR_OID_SNMPUNKNOWNCONTEXTS = "1.3.6.1.6.3.12.1.5.0";
        #endregion

        #region >> □□□□ENUM □□□□
        /// <summary>
        /// Privacyアルゴリズム
        /// </summary>
        public enum PrivacyAlgorithm
        {
            /// <summary>
            /// DES
            /// </summary>
            DES = 2,
            /// <summary>
            /// AES128
            /// </summary>
            AES128 = 4,
        }

        /// <summary>
        /// Authenticationハッシュアルゴリズム
        /// </summary>
        public enum AuthenticationHashAlgorithm
        {
            /// <summary>
            /// MD5
            /// </summary>
            MD5 = 2,
            /// <summary>
            /// SHA1
            /// </summary>
            SHA1 = 3,
            /// <summary>
            /// SHA256
            /// </summary>
            SHA256 = 5,
            /// <summary>
            /// SHA384
            /// </summary>
            SHA384 = 6,
            /// <summary>
            /// SHA512
            /// </summary>
            SHA512 = 7,
        }

        /// <summary>
        /// 汎用トラップの種別
        /// </summary>
        public enum GenericTrap
        {
            /// <summary>
            /// SNMPの再起動を示します。
            /// </summary>
            ColdStart = 0,
            /// <summary>
            /// SNMPのリセットを示します。
            /// </summary>
            WarmStart = 1,
            /// <summary>
            /// ネットワークインターフェースの切断を示します。
            /// </summary>
            LinkDown = 2,
            /// <summary>
            /// ネットワークインターフェースの接続を示します。
            /// </summary>
            LinkUp = 3,
            /// <summary>
            /// 認証失敗を示します。
            /// </summary>
            AuthenticationFailure = 4,
            /// <summary>
            /// EGP接続不能を示します。
            /// </summary>
            EgpNeighborLoss = 5,
            /// <summary>
            /// 製造会社独自の問題等を示します。
            /// </summary>
            EnterpriseSpecific = 6
        }

        /// <summary>
        /// SNMPメッセージステータスフラグ
        /// </summary>
        public enum MsgFlags
        {
            /// <summary>
            /// 0x00:認証無し、暗号化無し
            /// </summary>
            NoAuthNoPriv = 0x00,
            /// <summary>
            /// 0x00:レポート要求無し、認証無し、暗号化無し
            /// </summary>
            NoReportableNoAuthNoPriv = 0x00,
            /// <summary>
            /// 0x01:認証有り、暗号化無し
            /// </summary>
            AuthNoPriv = 0x01,
            /// <summary>
            /// 0x03:認証有り、暗号化有り
            /// </summary>
            AuthPriv = 0x03,
            /// <summary>
            /// 0x04:レポート要求有り、認証無し、暗号化無し
            /// </summary>
            ReportableNoAuthNoPriv = 0x04,
            /// <summary>
            /// 0x05:レポート要求有り、認証有り、暗号化無し
            /// </summary>
            ReportableAuthNoPriv = 0x05,
            /// <summary>
            /// 0x07:レポート要求有り、認証有り、暗号化有り
            /// </summary>
            ReportableAuthPriv = 0x07,
        }

        /// <summary>
        /// SNMPメッセージステータスフラグの各ビット
        /// </summary>
        public enum MsgFlagsBit
        {
            /// <summary>
            /// 0x02:暗号化ビットのフラグ
            /// </summary>
            PrivFlag = 0x02,
            /// <summary>
            /// 0x01:認証ビットのフラグ
            /// </summary>
            AuthFlag = 0x01,
            /// <summary>
            /// 0x04:レポート要求ビットのフラグ
            /// </summary>
            ReportableFlag = 0x04
        }

        /// <summary>
        /// SNMPエラーステータス
        /// </summary>
        public enum SnmpErrorStatus
        {
            /// <summary>
            /// エラーなし
            /// </summary>
            NoError,
            /// <summary>
            /// 要求が大きすぎます。
            /// </summary>
            TooBig,
            /// <summary>
            /// 指定した名前のMIBが存在しない場合を定義します。
            /// </summary>
            NoSuchName,
            /// <summary>
            /// 不正な値を設定しようとした場合を定義します。
            /// </summary>
            BadValue,
            /// <summary>
            /// 読み取り専用のMIBに書き込みをした場合を定義します。
            /// </summary>
            ReadOnly,
            /// <summary>
            /// SNMP処理中で原因不明のエラーが発生した場合を定義します。このエラーは上記以外の発生原因を定めていない状態です。
            /// </summary>
            GenErr,
            /// <summary>
            /// アクセスできないMIBを指定した場合を定義します。
            /// </summary>
            NoAccess,
            /// <summary>
            /// 型が不正な値を設定しようとした場合を定義します。
            /// </summary>
            WrongType,
            /// <summary>
            /// オブジェクトの現在の値の長さが合致しない場合を定義します。
            /// </summary>
            WrongLength,
            /// <summary>
            /// オブジェクト値をBER符号化できない場合を定義します。
            /// </summary>
            WrongEncoding,
            /// <summary>
            /// 指定値がMIBで定義された値の範囲外の値、Enumerationで定義した値以外の値、オブジェクトの文字列長が実装された長さを超えている等、そのMIB値が現在の条件では利用できない時を定義します。
            /// </summary>
            WrongValue,
            /// <summary>
            /// 存在しないMIBを作成できない場合を定義します。
            /// </summary>
            NoCreation,
            /// <summary>
            /// 複数のMIBに存在している依存関係を確認できない場合、またはSetRequestで指定している値同時設定した場合に、相互に依存関係がある時を定義します。
            /// </summary>
            InconsistentValue,
            /// <summary>
            /// SetRequestでComponentParamsからリソース要求されたが、エージェントマシンまたはオブジェクトでリソースが利用できない時を定義します。
            /// </summary>
            ResourceUnavailable,
            /// <summary>
            /// SetRequest要求の設定値に依存関係があり、エージェントマシンまたはオブジェクトがMIB設定を完了できない場合を定義します。
            /// </summary>
            CommitFailed,
            /// <summary>
            /// 設定の取り消しに失敗した場合を定義します。
            /// </summary>
            UndoFailed,
            /// <summary>
            /// 指定した名前のMIBに書き込み権がない場合を定義します。
            /// </summary>
            AuthorizationError,
            /// <summary>
            /// SetRequest要求の設定値はMIBが作られている値なので設定変更不可の場合を定義します。
            /// </summary>
            NotWritable,
            /// <summary>
            /// 指定した名前のMIBが現在作成できない場合を定義します。
            /// </summary>
            InconsistentName,
            /// <summary>
            /// securityName または securityLevel がサポートされていないエラーを示します。
            /// </summary>
            usmStatsUnsupportedSecLevels,
            /// <summary>
            /// メッセージのCreation-Timeがローカルの時刻と隔絶したことを示すエラーです。
            /// </summary>
            usmStatsNotInTimeWindows,
            /// <summary>
            /// ユーザ名が一致しないエラーを示します。
            /// </summary>
            usmStatsUnknownUserNames,
            /// <summary>
            /// USM情報のEngineIDが一致しないエラーを示します。
            /// </summary>
            usmStatsUnknownEngineIDs,
            /// <summary>
            /// HMAC認証エラーを示します。
            /// </summary>
            usmStatsWrongDigests,
            /// <summary>
            /// 暗号化したデータの解読に失敗したエラーを示します。
            /// </summary>
            usmStatsDecryptionErrors,
            /// <summary>
            /// SNMPメッセージ（=MPD）のエラーを示します。
            /// </summary>
            snmpMPDStats,
            /// <summary>
            /// 未知のSecurityModelを使用したことで発生したエラーを示します。
            /// </summary>
            snmpUnknownSecurityModels,
            /// <summary>
            /// Messageフラグの不具合を示します。
            /// </summary>
            snmpInvalidMsgs,
            /// <summary>
            /// 処理モデル（PdH）が未定義であることを示します。
            /// </summary>
            snmpUnknownPDUHandlers,
            /// <summary>
            /// 規定成されるContextが利用できないことを示します。
            /// </summary>
            snmpUnavailableContexts,
            /// <summary>
            /// 未知のContextが定義されていることを示します。
            /// </summary>
            snmpUnknownContexts,
        }
        #endregion
    }
    #endregion
}
