/*
 * Represents a VarBind that carries only an OID with the no-such-object marker as its value.
 * ValueObject returns a new Object on every read, so two reads are never the same reference.
 */
using System;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// VarBindのNoSuchObjectクラス。
    /// </summary>
    public class NoSuchObject : AbstractVarBind
    {
        /// <summary>
        /// 変数値の値 type の保持値を表示するプロパティ。
        /// </summary>
        public override object ValueObject { get { return new Object(); } }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_oid">OID。</param>
        public NoSuchObject(uint[] i_oid) : base(i_oid)
        {
        }

        /// <summary>
        /// TLVに変換して返却する。
        /// </summary>
        /// <returns>変換したTLV。</returns>
        public override ITlvComponent ToTlv()
        {
            // The sequence holds the OID followed by a NoSuchObject TLV built without arguments,
            // because this kind stores no value.
            Sequence l_sequence = new Sequence();
            Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier l_identifier = new Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier(Oid);
            Selnevel.PelneNex.Protocol.Snmp.Tlv.NoSuchObject l_TlvNoSuchObject = new Selnevel.PelneNex.Protocol.Snmp.Tlv.NoSuchObject();

            l_sequence.Add(l_identifier);
            l_sequence.Add(l_TlvNoSuchObject);

            return l_sequence;
        }
    }
}
