/*
 * Pairs an OID with an unsigned 32-bit time-ticks value and serializes the pair as a VarBind
 * sequence: an ObjectIdentifier TLV followed by a TimeTicks TLV.
 */
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// VarBindのTimeTicksクラス。
    /// </summary>
    public class TimeTicks : AbstractVarBind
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
        public TimeTicks(uint[] i_oid, uint i_value) : base(i_oid)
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
            // because the simple name TimeTicks here refers to this VarBind class.
            Sequence l_sequence = new Sequence();
            Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier l_identifier = new Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier(Oid);
            Selnevel.PelneNex.Protocol.Snmp.Tlv.TimeTicks l_TlvTimeTicks = new Selnevel.PelneNex.Protocol.Snmp.Tlv.TimeTicks(m_value);

            l_sequence.Add(l_identifier);
            l_sequence.Add(l_TlvTimeTicks);

            return l_sequence;
        }
    }
}
