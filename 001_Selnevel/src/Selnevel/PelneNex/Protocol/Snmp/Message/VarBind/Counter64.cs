/*
 * Pairs an OID with an unsigned 64-bit counter value and serializes the pair as a VarBind
 * sequence: an ObjectIdentifier TLV followed by a Counter64 TLV.
 */
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// VarBindのCounter64クラス。
    /// </summary>
    public class Counter64 : AbstractVarBind
    {
        /// <summary>
        /// 値を格納する変数。
        /// </summary>
        private ulong m_value;

        /// <summary>
        /// 値を表示するプロパティ。
        /// </summary>
        public ulong Value { get { return m_value; } }

        /// <summary>
        /// 変数値の値 type の保持値を表示するプロパティ。
        /// </summary>
        public override object ValueObject { get { return m_value; } }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_oid">OID。</param>
        /// <param name="i_value">値。</param>
        public Counter64(uint[] i_oid, ulong i_value) : base(i_oid)
        {
            // The whole ulong range is accepted; no narrowing takes place before encoding.
            m_value = i_value;
        }

        /// <summary>
        /// TLVに変換して返却する。
        /// </summary>
        /// <returns>変換したTLV。</returns>
        public override ITlvComponent ToTlv()
        {
            // The OID comes first and the value second. Fully qualified TLV names keep the Tlv
            // Counter64 apart from this VarBind class of the same name.
            Sequence l_sequence = new Sequence();
            Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier l_identifier = new Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier(Oid);
            Selnevel.PelneNex.Protocol.Snmp.Tlv.Counter64 l_tlvCounter64 = new Selnevel.PelneNex.Protocol.Snmp.Tlv.Counter64(m_value);

            l_sequence.Add(l_identifier);
            l_sequence.Add(l_tlvCounter64);

            return l_sequence;
        }
    }
}
