/*
 * Pairs a name OID with a value that is itself an OID. The pair is serialized as a VarBind
 * sequence of two ObjectIdentifier TLVs, the name first and the value second.
 */
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// VarBindのObjectIdentifierクラス。
    /// </summary>
    public class ObjectIdentifier : AbstractVarBind
    {
        /// <summary>
        /// 値を格納する変数。
        /// </summary>
        private uint[] m_valueArray;

        /// <summary>
        /// 値を表示するプロパティ。
        /// </summary>
        public uint[] ValueArray { get { return (uint[])m_valueArray.Clone(); } }

        /// <summary>
        /// 変数値の値 type の保持値を表示するプロパティ。
        /// </summary>
        public override object ValueObject { get { return m_valueArray.Clone(); } }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_oid">OID。</param>
        /// <param name="i_valueArray">値。</param>
        public ObjectIdentifier(uint[] i_oid, uint[] i_valueArray) : base(i_oid)
        {
            // The value OID is copied, and ValueArray and ValueObject return further copies, so
            // the stored array never escapes.
            m_valueArray = (uint[])i_valueArray.Clone();
        }

        /// <summary>
        /// TLVに変換して返却する。
        /// </summary>
        /// <returns>変換したTLV。</returns>
        public override ITlvComponent ToTlv()
        {
            // Both TLVs are Tlv ObjectIdentifier instances. The first comes from the base class's
            // Oid property, which returns a copy, and the second comes from the stored value
            // array; swapping them would swap name and value on the wire.
            Sequence l_sequence = new Sequence();
            Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier l_identifier = new Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier(Oid);
            Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier l_TlvObjectIdentifier = new Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier(m_valueArray);

            l_sequence.Add(l_identifier);
            l_sequence.Add(l_TlvObjectIdentifier);

            return l_sequence;
        }
    }
}
