/*
 * Pairs an OID with an unsigned 32-bit counter value and serializes the pair as a VarBind
 * sequence: an ObjectIdentifier TLV followed by a Counter32 TLV.
 */
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// VarBindのCounter32クラス。
    /// </summary>
    public class Counter32 : AbstractVarBind
    {
        /// <summary>
        /// 値を格納する変数。
        /// </summary>
        private uint m_value;

        /// <summary>
        /// 値を表示するプロパティ。
        /// </summary>
        public uint Value { get { return m_value; } }

        /// <summary>
        /// 変数値の値 type の保持値を表示するプロパティ。
        /// </summary>
        public override object ValueObject { get { return m_value; } }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_oid">OID。</param>
        /// <param name="i_value">値。</param>
        public Counter32(uint[] i_oid, uint i_value) : base(i_oid)
        {
            // The value is stored as given; every uint is accepted.
            m_value = i_value;
        }

        /// <summary>
        /// TLVに変換して返却する。
        /// </summary>
        /// <returns>変換したTLV。</returns>
        public override ITlvComponent ToTlv()
        {
            // The OID comes first and the value second. Fully qualified TLV names are needed
            // because inside this class the simple name Counter32 refers to the VarBind class
            // itself.
            Sequence l_sequence = new Sequence();
            Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier l_identifier = new Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier(Oid);
            Selnevel.PelneNex.Protocol.Snmp.Tlv.Counter32 l_tlvCounter32 = new Selnevel.PelneNex.Protocol.Snmp.Tlv.Counter32(m_value);

            l_sequence.Add(l_identifier);
            l_sequence.Add(l_tlvCounter32);
            
            return l_sequence;
        }
    }
}
