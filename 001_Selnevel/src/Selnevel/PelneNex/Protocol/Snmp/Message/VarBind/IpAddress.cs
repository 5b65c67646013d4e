/*
 * Pairs an OID with an address given as a byte array and serializes the pair as a VarBind
 * sequence: an ObjectIdentifier TLV followed by an IpAddress TLV.
 */
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// VarBindのIpAddressクラス。
    /// </summary>
    public class IpAddress : AbstractVarBind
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
        public IpAddress(uint[] i_oid, byte[] i_valueArray) : base(i_oid)
        {
            // The array is copied, and both ValueArray and ValueObject return further copies, so
            // callers can never alter the stored bytes.
            m_valueArray = (byte[])i_valueArray.Clone();
        }

        /// <summary>
        /// TLVに変換して返却する。
        /// </summary>
        /// <returns>変換したTLV。</returns>
        public override ITlvComponent ToTlv()
        {
            // The stored bytes go unchanged to the Tlv IpAddress, so their count is whatever the
            // caller supplied.
            Sequence l_sequence = new Sequence();
            Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier l_identifier = new Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier(Oid);
            Selnevel.PelneNex.Protocol.Snmp.Tlv.IpAddress l_TlvIpAddress = new Selnevel.PelneNex.Protocol.Snmp.Tlv.IpAddress(m_valueArray);

            l_sequence.Add(l_identifier);
            l_sequence.Add(l_TlvIpAddress);

            return l_sequence;
        }
    }
}
