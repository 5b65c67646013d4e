/*
 * Pairs an OID with an octet-string value and serializes the pair as an ObjectIdentifier TLV
 * followed by an OctetString TLV. The value is given either as bytes or as text encoded with an
 * Encoding chosen by the caller. GetString decodes the stored bytes with whatever Encoding is
 * passed, so text round-trips only when the same Encoding is used in both directions.
 */
using System.Text;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// VarBindのOctetStringクラス。
    /// </summary>
    public class OctetString : AbstractVarBind
    {
        /// <summary>
        /// 値を格納する変数。
        /// </summary>
        private byte[] m_valueArray;

        /// <summary>
        /// 値を表示するプロパティ。
        /// </summary>
        public byte[] ValueArray { get { return (byte[])m_valueArray.Clone(); } }

        /// <summary>
        /// 変数値の値 type の保持値を表示するプロパティ。
        /// </summary>
        public override object ValueObject { get { return m_valueArray.Clone(); } }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_oid">OID。</param>
        /// <param name="i_valueArray">値。</param>
        public OctetString(uint[] i_oid, byte[] i_valueArray) : base(i_oid)
        {
            // The byte array is copied, so later changes to the caller's array do not alter the
            // value.
            m_valueArray = (byte[])i_valueArray.Clone();
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_oid">OID。</param>
        /// <param name="i_valueString">値。</param>
        /// <param name="i_encoding">文字列をバイト配列に変換する際のエンコーディング。</param>
        public OctetString(uint[] i_oid, string i_valueString, Encoding i_encoding) : base(i_oid)
        {
            // The text is encoded into a new array that only this instance holds, so no extra copy
            // is needed. For example, "ab" under ASCII becomes the two bytes 0x61 and 0x62.
            m_valueArray = i_encoding.GetBytes(i_valueString);
        }

        /// <summary>
        /// TLVに変換して返却する。
        /// </summary>
        /// <returns>変換したTLV。</returns>
        public override ITlvComponent ToTlv()
        {
            // The OID comes first and the value second. Fully qualified TLV names separate the Tlv
            // OctetString from this VarBind class of the same name.
            Sequence l_sequence = new Sequence();
            Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier l_identifier = new Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier(Oid);
            Selnevel.PelneNex.Protocol.Snmp.Tlv.OctetString l_tlvOctetString = new Selnevel.PelneNex.Protocol.Snmp.Tlv.OctetString(m_valueArray);

            l_sequence.Add(l_identifier);
            l_sequence.Add(l_tlvOctetString);

            return l_sequence;
        }

        /// <summary>
        /// バイト配列を文字列に変換して返却する。
        /// </summary>
        /// <param name="i_encoding">バイト配列を文字列に変換する際のエンコーディング。</param>
        /// <returns>文字列。</returns>
        public string GetString(Encoding i_encoding)
        {
            // The stored bytes are decoded without copying. Decoding 0x61 and 0x62 with ASCII
            // gives "ab", but another Encoding may give different text for the same bytes.
            return i_encoding.GetString(m_valueArray);
        }
    }
}
