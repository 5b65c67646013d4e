/*
 * Represents a VarBind that carries only an OID with the no-such-instance marker as its value.
 * ValueObject returns a new Object on every read, so two reads never compare equal by reference.
 */
using System;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// VarBindのNoSuchInstanceクラス。
    /// </summary>
    public class NoSuchInstance : AbstractVarBind
    {
        /// <summary>
        /// 変数値の値 type の保持値を表示するプロパティ。
        /// </summary>
        public override object ValueObject { get { return new Object(); } }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_oid">OID。</param>
        public NoSuchInstance(uint[] i_oid) : base(i_oid)
        {
        }

        /// <summary>
        /// TLVに変換して返却する。
        /// </summary>
        /// <returns>変換したTLV。</returns>
        public override ITlvComponent ToTlv()
        {
            // The sequence holds the OID followed by a NoSuchInstance TLV built without arguments,
            // because this kind stores no value.
            Sequence l_sequence = new Sequence();
            Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier l_identifier = new Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier(Oid);
            Selnevel.PelneNex.Protocol.Snmp.Tlv.NoSuchInstance l_TlvNoSuchInstance = new Selnevel.PelneNex.Protocol.Snmp.Tlv.NoSuchInstance();

            l_sequence.Add(l_identifier);
            l_sequence.Add(l_TlvNoSuchInstance);

            return l_sequence;
        }
    }
}
