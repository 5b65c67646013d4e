/*
 * Represents a VarBind that carries only an OID with a Null value. ValueObject returns a new
 * Object on every read rather than null, so it never yields the same reference twice.
 */
using System;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// VarBindのNullクラス。
    /// </summary>
    public class Null : AbstractVarBind
    {
        /// <summary>
        /// 変数値の値 type の保持値を表示するプロパティ。
        /// </summary>
        public override object ValueObject { get { return new Object(); } }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_oid">OID。</param>
        public Null(uint[] i_oid) : base(i_oid)
        {
        }

        /// <summary>
        /// TLVに変換して返却する。
        /// </summary>
        /// <returns>変換したTLV。</returns>
        public override ITlvComponent ToTlv()
        {
            // The sequence holds the OID followed by a Null TLV built without arguments, because
            // no value is stored for this kind.
            Sequence l_sequence = new Sequence();
            Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier l_identifier = new Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier(Oid);
            Selnevel.PelneNex.Protocol.Snmp.Tlv.Null l_tlvNull = new Selnevel.PelneNex.Protocol.Snmp.Tlv.Null();

            l_sequence.Add(l_identifier);
            l_sequence.Add(l_tlvNull);

            return l_sequence;
        }
    }
}
