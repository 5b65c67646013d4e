/*
 * Wraps SNMP data for callers. SnmpV3UsmCommonParameters keeps an engine ID, a boot count and a
 * base engine time that a stopwatch moves forward. SnmpVarBind exposes one variable binding
 * through one TryParse method per value type: each method tests the binding's concrete type with
 * `as`, and on a match returns true with the value, with arrays cloned first. On a mismatch it
 * returns false and the matching PARSEFAILED_* constant. Utility converts OIDs between dotted
 * strings and uint arrays, and SnmpVarBind uses it to build its string forms. The classes share no
 * state with each other.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;

namespace Selnevel.PelneNex.Protocol.Snmp
{
    /// <summary>
    /// SNMPv3仕様のUSM個別パラメータモデル
    /// USMで共通となるパーメータを格納したクラスとなり、
    /// 外部モジュール（呼出元）にIPアドレス毎に本インスタンスを保持させることで
    /// SNMPv3の機密性とTimeWindowを実装する
    /// </summary>
    public class SnmpV3UsmCommonParameters
    {
        /// <summary>
        /// エンジンID を取得する
        /// Clone関数でインスタンスの複製情報を返却
        /// </summary>
        public byte[] EngineId
        {
            // Each read returns a fresh copy, so changing the returned bytes does not change the
            // stored engine ID; after the parameterless constructor the copy is an empty array.
            get
            {
                return (byte[])m_engineId.Clone();
            }
        }

        /// <summary>
        /// エンジン ブート回数を取得する
        /// </summary>
        public int EngineBoots
        {
            get
            {
                // The boot count is fixed at construction; nothing in this class changes it
                // afterwards, unlike the engine time, which grows as the stopwatch runs.
                return m_engineBoots;
            }
        }

        /// <summary>
        /// エンジン タイムを取得する
        /// </summary>
        public int EngineTime
        {
            get
            {
                // The engine time is not stored as it ticks. It is the time given at construction
                // plus the whole seconds elapsed since then on a stopwatch, which changes of the
                // wall clock do not move. For example, a value of 1000 read 25.7 seconds later
                // gives 1025.
                return m_engineTime + (int)m_instanceCreated.Elapsed.TotalSeconds;
            }
        }

        /// <summary>
        /// エンジンIDを保持するOctetStringオブジェクト
        /// </summary>
        private byte[] m_engineId;

        /// <summary>
        /// エンジンのブート回数を保持する整数
        /// </summary>
        private int m_engineBoots;

        /// <summary>
        /// エンジンのタイム
        /// </summary>
        private int m_engineTime;

        /// <summary>
        /// エンジンのタイムを計際するための初回時間を記録
        /// </summary>
        private System.Diagnostics.Stopwatch m_instanceCreated;

        /// <summary>
        /// Initializes a new instance of the SnmpV3UsmCommonParameters class.
        /// </summary>
        public SnmpV3UsmCommonParameters()
            : this(new byte[0])
        {
        }

        /// <summary>
        /// Initializes a new instance of the SnmpV3UsmCommonParameters class.
        /// </summary>
        /// <param name="i_engineId">エンジンID。</param>        
        public SnmpV3UsmCommonParameters(byte[] i_engineId)
            : this(i_engineId, 0, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SnmpV3UsmCommonParameters class.
        /// </summary>
        /// <param name="i_engineId">エンジンID。</param>
        /// <param name="i_engineBoots">エンジン ブート回数。</param>
        /// <param name="i_engineTime">エンジン タイム。</param>       
        public SnmpV3UsmCommonParameters(byte[] i_engineId, int i_engineBoots, int i_engineTime)
        {
            // Clone copies the caller's array, so later writes to i_engineId do not reach this
            // instance; a null i_engineId throws NullReferenceException here, before any field is
            // set.
            this.m_engineId = (byte[])i_engineId.Clone();
            this.m_engineBoots = i_engineBoots;
            this.m_engineTime = i_engineTime;
            // The stopwatch starts last, so EngineTime counts from the end of construction;
            // because the seconds are truncated, an instance built with time 0 reads 0 until one
            // full second has passed.
            this.m_instanceCreated = System.Diagnostics.Stopwatch.StartNew();
        }
    }

    /// <summary>
    /// Read-only view over one received variable binding. A failed TryParse puts a PARSEFAILED_*
    /// value into its out parameter, and some of these (0, "") are also valid real values, so only
    /// the returned bool shows whether the parse worked.
    /// </summary>
    public class SnmpVarBind
    {
        /// <summary>
        /// パース失敗を示す値：<see cref="int"/>
        /// </summary>
        public const int PARSEFAILED_INT = 0;

        /// <summary>
        /// パース失敗を示す値：<see cref="uint"/>
        /// </summary>
        public const uint PARSEFAILED_UINT = 0;

        /// <summary>
        /// パース失敗を示す値：<see cref="ulong"/>
        /// </summary>
        public const ulong PARSEFAILED_ULONG = 0;

        /// <summary>
        /// パース失敗を示す値：<see cref="string"/>
        /// </summary>
        public const string PARSEFAILED_STRING = "";

        /// <summary>
        /// パース失敗を示す値：<see cref="byte"/>の配列
        /// </summary>
        public const byte[] PARSEFAILED_BYTEARRAY = null;

        /// <summary>
        /// パース失敗を示す値：<see cref="uint"/>の配列
        /// </summary>
        public const uint[] PARSEFAILED_UINTARRAY = null;

        /// <summary>
        /// パース失敗を示す値：<see cref="IPAddress"/>
        /// </summary>
        public const IPAddress PARSEFAILED_IPADDRESS = null;

        /// <summary>
        /// SNMPのVarBind
        /// </summary>
        private AbstractVarBind m_varBind;

        /// <summary>
        /// 変数名を取得する
        /// 受信データのOidArray(uint[])を文字列のOidとして取得する
        /// </summary>
        public string OidString
        {
            get
            {
                // Converts the binding's OID arcs to dotted form, e.g. {1, 3, 6, 1, 2} gives
                // "1.3.6.1.2"; an empty arc array makes the conversion fail, and the property then
                // yields the empty string instead of throwing.
                if (Utility.UintArrayToOidString(m_varBind.Oid, out string stringOid))
                {
                    return stringOid;
                }
                else
                {
                    return PARSEFAILED_STRING;
                }
            }
        }

        /// <summary>
        /// 変数名を取得する
        /// 受信データのOidArray(uint[])を返却する
        /// </summary>
        public uint[] OidUIntArray
        {
            get
            {
                // Clone gives the caller its own array, so edits to it leave the binding
                // unchanged.
                return (uint[])m_varBind.Oid.Clone();
            }
        }

        /// <summary>
        /// SNMPのVarBindが持つ実際のデータ
        /// オブジェクト型なのでキャストして利用する。
        /// </summary>
        public object Value
        {
            get
            {
                // Unlike the typed accessors, this hands back the stored value object with no type
                // check and no copy made here; callers cast it to the type they expect.
                return m_varBind.ValueObject;
            }
        }

        /// <summary>
        /// The reference is stored without a null check; with null, every TryParse method and
        /// VarBindToString take their failure path, while OidString, OidUIntArray and Value throw
        /// NullReferenceException.
        /// </summary>
        internal SnmpVarBind(AbstractVarBind i_varBind)
        {
            m_varBind = i_varBind;
        }

        /// <summary>
        /// SNMPのVarBindが持つデータを<see cref="Integer"/>として取得する
        /// 取得データが"Integer型("Int32型"の別称該当)"場合はその値が"o_value"に格納され"True"を返却する
        /// 取得データが"Integer型("Int32型"の別称該当)"以外の場合は"PARSEFAILED_INT"が"o_value"に格納され"False"を返却する
        /// </summary>
        /// <param name="o_value">取得データ</param>
        /// <returns>取得データが"Integer型"の場合: 取得成功 = True, 取得失敗 = False</returns>
        public bool TryParseIntegerToInt(out int o_value)
        {
            // `as` yields null both when the binding holds another value type and when m_varBind
            // itself is null, so both cases reach the failure branch; the other TryParse methods
            // follow the same pattern.
            Integer integer = m_varBind as Integer;
            if (integer != null)
            {
                o_value = integer.Value;
                return true;
            }
            else
            {
                // A failed parse and a real Integer of 0 both leave o_value at 0; only the return
                // value tells them apart.
                o_value = PARSEFAILED_INT;
                return false;
            }
        }

        /// <summary>
        /// SNMPのVarBindが持つデータを<see cref="OctetString"/>として取得する
        /// 取得データが"OctetString型"場合はその値が"o_value"に格納され"True"を返却する
        /// 取得データが"OctetString型"以外の場合は"PARSEFAILED_BYTEARRAY"が"o_value"に格納され"False"を返却する
        /// </summary>
        /// <param name="o_value">取得データ</param>
        /// <returns>取得データが"OctetString型"の場合: 取得成功 = True, 取得失敗 = False</returns>
        public bool TryParseOctetStringToByteArray(out byte[] o_value)
        {
            OctetString octetString = m_varBind as OctetString;
            if (octetString != null)
            {
                byte[] valueArray = octetString.ValueArray;
                if (valueArray != null)
                {
                    // The bytes are cloned before being handed out, so the caller owns the array
                    // it receives and may change it freely.
                    o_value = (byte[])valueArray.Clone();
                    return true;
                }
                else
                {
                    o_value = PARSEFAILED_BYTEARRAY;
                    return false;
                }
            }
            else
            {
                o_value = PARSEFAILED_BYTEARRAY;
                return false;
            }
        }

        /// <summary>
        /// SNMPのVarBindが持つデータを<see cref="OctetString"/>を<see cref="string"/>に変換して取得する
        /// 取得データが"OctetString型"場合はその値を文字列に変換して"o_value"に格納し"True"を返却する
        /// 取得データが"OctetString型"以外の場合は"PARSEFAILED_STRING"が"o_value"に格納され"False"を返却する 
        /// </summary>
        /// <remarks> OctetString型以外の入力は変換に失敗する</remarks>
        /// <param name="i_stringEncoding">文字列のエンコード方式</param>
        /// <param name="o_value">取得データ</param>
        /// <returns>取得データが"OctetString型"の場合: 取得成功 = True, 取得失敗 = False</returns>
        public bool TryParseOctetStringToString(Encoding i_stringEncoding, out string o_value)
        {
            // Reuses the byte-array parse, so the type check and the copy happen there and this
            // method only decodes; a null i_stringEncoding throws NullReferenceException on a
            // match instead of returning false.
            if (TryParseOctetStringToByteArray(out byte[] byteArray))
            {
                if (byteArray != null)
                {
                    // Decoding goes through the caller's encoding, e.g. bytes 48 69 under ASCII or
                    // UTF-8 give "Hi".
                    o_value = i_stringEncoding.GetString(byteArray);
                    return true;
                }
                else
                {
                    o_value = PARSEFAILED_STRING;
                    return false;
                }
            }
            else
            {
                o_value = PARSEFAILED_STRING;
                return false;
            }
        }

        /// <summary>
        /// SNMPのVarBindが持つデータを<see cref="ObjectIdentifier"/>として取得する
        /// 取得データが"ObjectIdentifier型"場合はその値が"o_value"に格納され"True"を返却する
        /// 取得データが"ObjectIdentifier型"以外の場合は"PARSEFAILED_UINTARRAY"が"o_value"に格納され"False"を返却する 
        /// </summary>
        /// <param name="o_value">取得データ</param>
        /// <returns>取得データが"ObjectIdentifier型"の場合: 取得成功 = True, 取得失敗 = False</returns>
        public bool TryParseObjectIdentifierToUintArray(out uint[] o_value)
        {
            ObjectIdentifier objectIdentifier = m_varBind as ObjectIdentifier;
            if (objectIdentifier != null)
            {
                uint[] valueArray = objectIdentifier.ValueArray;
                if (valueArray != null)
                {
                    // The arcs are cloned for the caller, as the byte arrays are in the
                    // octet-string parse.
                    o_value = (uint[])valueArray.Clone();
                    return true;
                }
                else
                {
                    o_value = PARSEFAILED_UINTARRAY;
                    return false;
                }
            }
            else
            {
                o_value = PARSEFAILED_UINTARRAY;
                return false;
            }
        }

        /// <summary>
        /// SNMPのVarBindが持つデータを<see cref="ObjectIdentifier"/>を<see cref="string"/>に変換して取得する
        /// 取得データが"ObjectIdentifier型"場合はその値を文字列に変換して"o_value"に格納し"True"を返却する
        /// 取得データが"ObjectIdentifier型"以外の場合は"PARSEFAILED_STRING"が"o_value"に格納され"False"を返却する        
        /// </summary>
        /// <param name="o_value">取得データ</param>
        /// <returns>取得データが"ObjectIdentifier型"の場合: 取得成功 = True, 取得失敗 = False</returns>
        public bool TryParseObjectIdentifierToString(out string o_value)
        {
            if (TryParseObjectIdentifierToUintArray(out uint[] uintArrayOid))
            {
                if (uintArrayOid != null)
                {
                    // Success now also depends on the string conversion: an OID value with no arcs
                    // passes the array parse but fails here, and the method returns false with the
                    // empty string.
                    return Utility.UintArrayToOidString(uintArrayOid, out o_value);
                }
                else
                {
                    o_value = PARSEFAILED_STRING;
                    return false;
                }
            }
            else
            {
                o_value = PARSEFAILED_STRING;
                return false;
            }
        }

        /// <summary>
        /// SNMPのVarBindが持つデータを<see cref="IpAddress"/>として取得する
        /// 取得データが"IpAddress型"場合はその値が"o_value"に格納され"True"を返却する
        /// 取得データが"IpAddress型"以外の場合は"PARSEFAILED_IPADDRESS"が"o_value"に格納され"False"を返却する
        /// </summary>
        /// <param name="o_value">取得データ</param>
        /// <returns>取得データが"IpAddress型"の場合: 取得成功 = True, 取得失敗 = False</returns>
        public bool TryParseIpAddressToIPAddress(out IPAddress o_value)
        {
            IpAddress ipAddress = m_varBind as IpAddress;
            if (ipAddress != null)
            {
                byte[] valueArray = ipAddress.ValueArray;
                if (valueArray != null)
                {
                    o_value = new IPAddress(valueArray);
                    return true;
                }
                else
                {
                    o_value = PARSEFAILED_IPADDRESS;
                    return false;
                }
            }
            else
            {
                o_value = PARSEFAILED_IPADDRESS;
                return false;
            }
        }

        /// <summary>
        /// SNMPのVarBindが持つデータを<see cref="Counter32"/>として取得する
        /// 取得データが"Counter32型"場合はその値が"o_value"に格納し"True"を返却する
        /// 取得データが"Counter32型"以外の場合は"PARSEFAILED_UINT"が"o_value"に格納され"False"を返却する
        /// </summary>
        /// <param name="o_value">取得データ</param>
        /// <returns>取得データが"Counter32型"の場合: 取得成功 = True, 取得失敗 = False</returns>
        public bool TryParseCounter32ToUint(out uint o_value)
        {
            Counter32 counter32 = m_varBind as Counter32;
            if (counter32 != null)
            {
                // Counter32, Gauge32 and TimeTicks all map to uint but are separate types, so a
                // Gauge32 or TimeTicks binding makes this method return false.
                o_value = counter32.Value;
                return true;
            }
            else
            {
                o_value = PARSEFAILED_UINT;
                return false;
            }
        }

        /// <summary>
        /// SNMPのVarBindが持つデータを<see cref="Gauge32"/>として取得する
        /// 取得データが"Gauge32型"場合はその値が"o_value"に格納し"True"を返却する
        /// 取得データが"Gauge32型"以外の場合は"PARSEFAILED_UINT"が"o_value"に格納され"False"を返却する
        /// </summary>
        /// <param name="o_value">取得データ</param>
        /// <returns>取得データが"Gauge32型"の場合: 取得成功 = True, 取得失敗 = False</returns>
        public bool TryParseGauge32ToUint(out uint o_value)
        {
            Gauge32 gauge32 = m_varBind as Gauge32;
            if (gauge32 != null)
            {
                o_value = gauge32.Value;
                return true;
            }
            else
            {
                o_value = PARSEFAILED_UINT;
                return false;
            }
        }

        /// <summary>
        /// SNMPのVarBindが持つデータを<see cref="TimeTicks"/>として取得する
        /// 取得データが"TimeTicks型"場合はその値が"o_value"に格納し"True"を返却する
        /// 取得データが"TimeTicks型"以外の場合は"PARSEFAILED_UINT"が"o_value"に格納され"False"を返却する
        /// </summary>
        /// <param name="o_value">取得データ</param>
        /// <returns>取得データが"TimeTicks型"の場合: 取得成功 = True, 取得失敗 = False</returns>
        public bool TryParseTimeTicksToUint(out uint o_value)
        {
            TimeTicks timeTicks = m_varBind as TimeTicks;
            if (timeTicks != null)
            {
                // The raw tick count is returned; no conversion to a time span is done here.
                o_value = timeTicks.Value;
                return true;
            }
            else
            {
                o_value = PARSEFAILED_UINT;
                return false;
            }
        }

        /// <summary>
        /// SNMPのVarBindが持つデータを<see cref="Opaque"/>として取得する
        /// 取得データが"Opaque型"場合はその値が"o_value"に格納され"True"を返却する
        /// 取得データが"Opaque型"以外の場合は"PARSEFAILED_BYTEARRAY"が"o_value"に格納され"False"を返却する
        /// </summary>
        /// <param name="o_value">取得データ</param>
        /// <returns>取得データが"Opaque型"の場合: 取得成功 = True, 取得失敗 = False</returns>
        public bool TryParseOpaqueToByteArray(out byte[] o_value)
        {
            Opaque opaque = m_varBind as Opaque;
            if (opaque != null)
            {
                byte[] valueArray = opaque.ValueArray;
                if (valueArray != null)
                {
                    // Opaque bytes are returned raw and cloned, with no attempt to decode what
                    // they contain.
                    o_value = (byte[])valueArray.Clone();
                    return true;
                }
                else
                {
                    o_value = PARSEFAILED_BYTEARRAY;
                    return false;
                }
            }
            else
            {
                o_value = PARSEFAILED_BYTEARRAY;
                return false;
            }
        }

        /// <summary>
        /// SNMPのVarBindが持つデータを<see cref="Counter64"/>として取得する
        /// 取得データが"Counter64型"場合はその値が"o_value"に格納し"True"を返却する
        /// 取得データが"Counter64型"以外の場合は"PARSEFAILED_ULONG"が"o_value"に格納され"False"を返却する
        /// </summary>
        /// <param name="o_value">取得データ</param>
        /// <returns>取得データが"Counter64型"の場合: 取得成功 = True, 取得失敗 = False</returns>
        public bool TryParseCounter64ToUlong(out ulong o_value)
        {
            Counter64 counter64 = m_varBind as Counter64;
            if (counter64 != null)
            {
                // The full 64-bit value is returned; there is no fallback to a 32-bit counter, so
                // a Counter32 binding returns false here.
                o_value = counter64.Value;
                return true;
            }
            else
            {
                o_value = PARSEFAILED_ULONG;
                return false;
            }
        }

        /// <summary>
        /// SNMPのVarBindが持つデータを<see cref="string"/>で出力する
        /// </summary>
        public string VarBindToString(Encoding i_encoding)
        {
            // All casts are tried up front, and the first non-null one in the chain below decides
            // the output; an unmatched value type or a null binding falls through to the empty
            // string.
            Integer integer = m_varBind as Integer;
            OctetString octetString = m_varBind as OctetString;
            ObjectIdentifier objectIdentifier = m_varBind as ObjectIdentifier;
            IpAddress ipAddress = m_varBind as IpAddress;
            Counter32 counter32 = m_varBind as Counter32;
            Gauge32 gauge32 = m_varBind as Gauge32;
            TimeTicks timeTicks = m_varBind as TimeTicks;
            Opaque opaque = m_varBind as Opaque;
            Counter64 counter64 = m_varBind as Counter64;

            if (integer != null)
            {
                return integer.Value.ToString();
            }
            else if (octetString != null)
            {
                // Octet strings are shown both decoded and as hex, e.g. bytes 41 42 under ASCII
                // give "AB(41-42)", because BitConverter.ToString writes uppercase hex pairs
                // joined by hyphens.
                var valueString = i_encoding.GetString(octetString.ValueArray);
                var valueStringBinary = BitConverter.ToString(octetString.ValueArray);
                return valueString + "(" + valueStringBinary + ")";
            }
            else if (objectIdentifier != null)
            {
                // An OID with no arcs fails the conversion and renders as the empty string.
                if (Utility.UintArrayToOidString(objectIdentifier.ValueArray, out string stringOid))
                {
                    return stringOid;
                }
                else
                {
                    return "";
                }
            }
            else if (ipAddress != null)
            {
                return new IPAddress(ipAddress.ValueArray).ToString();
            }
            else if (counter32 != null)
            {
                return counter32.Value.ToString();
            }
            else if (gauge32 != null)
            {
                return gauge32.Value.ToString();
            }
            else if (timeTicks != null)
            {
                return timeTicks.Value.ToString();
            }
            else if (opaque != null)
            {
                // Opaque values appear only as hex, e.g. bytes 01 FF give "01-FF", since their
                // content is not decoded.
                return BitConverter.ToString(opaque.ValueArray);
            }
            else if (counter64 != null)
            {
                return counter64.Value.ToString();
            }
            else
            {
                return "";
            }
        }
    }

    /// <summary>
    /// SNMP関係のユーティリティ関数群
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// パース失敗を示す値：<see cref="uint"/>の配列
        /// </summary>
        public const uint[] PARSEFAILED_UINTARRAY = null;

        /// <summary>
        /// パース失敗を示す値：<see cref="string"/>
        /// </summary>
        public const string PARSEFAILED_STRING = "";

        /// <summary>
        /// ドット区切り形式のストリングをuintの配列に変換する
        /// </summary>
        /// <param name="i_stringOid">変換対象のOIDとなるstring</param>
        /// <param name="o_uintArrayOid">入力値をuintの配列にしたもの</param>
        /// <returns>true = 配列の変換成功, false = 配列の変換失敗</returns>
        public static bool StringOidToUintArray(string i_stringOid, out uint[] o_uintArrayOid)
        {
            // Null and empty input fail before splitting, leaving the out array null.
            if (string.IsNullOrEmpty(i_stringOid))
            {
                o_uintArrayOid = null;
                return false;
            }
            var splited = i_stringOid.Split('.');
            o_uintArrayOid = new uint[splited.Length];
            for (int i = 0; i < o_uintArrayOid.Length; i++)
            {
                if (!uint.TryParse(splited[i], out uint result))
                {
                    // Returning here leaves the out array assigned, holding the parts parsed so
                    // far and zeros after them, e.g. "1.x.3" returns false with {1, 0, 0}.
                    return false;
                }
                o_uintArrayOid[i] = result;
            }
            return true;
        }

        /// <summary>
        /// uintの配列をドット区切り形式のストリングに変換する
        /// </summary>
        /// <param name="i_uintArrayOid">変換対象のOIDとなるuintの配列</param>
        /// <param name="o_stringOid">入力値をストリングにしたもの</param>
        /// <returns>true = ストリングへの変換成功, false = ストリングへの変換失敗</returns>
        public static bool UintArrayToOidString(uint[] i_uintArrayOid, out string o_stringOid)
        {
            // Null and zero-length arrays both fail with the empty string, so a successful result
            // always has at least one arc.
            if (i_uintArrayOid == null)
            {
                o_stringOid = PARSEFAILED_STRING;
                return false;
            }
            else if (i_uintArrayOid.Length == 0)
            {
                o_stringOid = PARSEFAILED_STRING;
                return false;
            }
            else
            {
                // Each arc is written followed by a dot, and the last dot is removed afterwards,
                // e.g. {1, 3, 6} builds "1.3.6." and then "1.3.6"; the empty-array check above
                // ensures there is a dot to remove.
                var buff = new StringBuilder();
                for (int i = 0; i < i_uintArrayOid.Length; i++)
                {
                    buff.Append(i_uintArrayOid[i].ToString());
                    buff.Append(".");
                }
                buff.Remove(buff.ToString().Length - 1, 1);

                o_stringOid = buff.ToString();
                return true;
            }
        }
    }
}
