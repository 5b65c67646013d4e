/*
 * Pairs an OID with a signed 32-bit integer and serializes the pair as a VarBind sequence: an
 * ObjectIdentifier TLV followed by an Integer TLV.
 */
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// VarBindのIntegerクラス。
    /// </summary>
    public class Integer : AbstractVarBind
    {
        /// <summary>
        /// 値を格納する変数。
        /// </summary>
        private int m_value;

        /// <summary>
        /// 値を表示するプロパティ。
        /// </summary>
        public int Value { get { return m_value; } }

        /// <summary>
        /// 変数値の値 type の保持値を表示するプロパティ。
        /// </summary>
        public override object ValueObject { get { return m_value; } }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_oid">OID。</param>
        /// <param name="i_value">値。</param>
        public Integer(uint[] i_oid, int i_value) : base(i_oid)
        {
            // Negative values are accepted; the sign is carried through to the Integer TLV.
            m_value = i_value;
        }

        /// <summary>
        /// TLVに変換して返却する。
        /// </summary>
        /// <returns>変換したTLV。</returns>
        public override ITlvComponent ToTlv()
        {
            // The OID comes first and the value second. Fully qualified TLV names separate the Tlv
            // Integer from this VarBind class of the same name.
            Sequence l_sequence = new Sequence();
            Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier l_identifier = new Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier(Oid);
            Selnevel.PelneNex.Protocol.Snmp.Tlv.Integer l_TlvInteger = new Selnevel.PelneNex.Protocol.Snmp.Tlv.Integer(m_value);

            l_sequence.Add(l_identifier);
            l_sequence.Add(l_TlvInteger);

            return l_sequence;
        }
    }
}
