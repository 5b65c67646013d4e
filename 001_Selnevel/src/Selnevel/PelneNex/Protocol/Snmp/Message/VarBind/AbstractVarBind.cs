using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// VarBind基底クラス。
    /// </summary>
    public abstract class AbstractVarBind : ITlvConvertable
    {
        /// <summary>
        /// OIDを格納する変数。
        /// </summary>
        private uint[] m_oid;

        /// <summary>
        /// 変数値の値 type の保持値を表示するプロパティ。
        /// </summary>
        public abstract object ValueObject { get; }

        /// <summary>
        /// TLVに変換して返却する。
        /// </summary>
        /// <returns>変換したTLV。</returns>
        public abstract ITlvComponent ToTlv();

        /// <summary>
        /// OIDを表示するプロパティ。
        /// </summary>
        public uint[] Oid { get { return (uint[])m_oid.Clone(); } }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_oid">OID。</param>
        public AbstractVarBind(uint[] i_oid)
        {
            // The OID is cloned on input here and again on every read of Oid, so callers never
            // share the stored array. A null OID throws here.
            m_oid = (uint[])i_oid.Clone();
        }

        /// <summary>
        /// バイト数を返却する。
        /// </summary>
        /// <returns>バイト数。</returns>
        public int GetLentghInByteArray()
        {
            // Each call rebuilds the TLV. The length covers the whole binding sequence, OID and
            // value together.
            return this.ToTlv().GetLentghInByteArray();
        }
    }
}
