/*
 * Pairs an OID with an opaque byte array and serializes the pair as a VarBind sequence: an
 * ObjectIdentifier TLV followed by an Opaque TLV.
 */
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// VarBindのOpaqueクラス。
    /// </summary>
    public class Opaque : AbstractVarBind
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
        public Opaque(uint[] i_oid, byte[] i_valueArray) : base(i_oid)
        {
            // The array is copied, and ValueArray and ValueObject return further copies, so the
            // stored bytes cannot be changed from outside.
            m_valueArray = (byte[])i_valueArray.Clone();
        }

        /// <summary>
        /// TLVに変換して返却する。
        /// </summary>
        /// <returns>変換したTLV。</returns>
        public override ITlvComponent ToTlv()
        {
            // The bytes are handed unchanged to the Tlv Opaque. The OID comes first, and fully
            // qualified names avoid the clash with this class's own name.
            Sequence l_sequence = new Sequence();
            Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier l_identifier = new Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier(Oid);
            Selnevel.PelneNex.Protocol.Snmp.Tlv.Opaque l_TlvOpaque = new Selnevel.PelneNex.Protocol.Snmp.Tlv.Opaque(m_valueArray);

            l_sequence.Add(l_identifier);
            l_sequence.Add(l_TlvOpaque);

            return l_sequence;
        }
    }
}
