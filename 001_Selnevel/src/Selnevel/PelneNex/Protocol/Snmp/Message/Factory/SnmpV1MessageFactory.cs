/*
 * Builds an SNMPv1 message object from raw bytes. It expects an outer Sequence, a version Integer
 * equal to V1, a community OctetString, and then the PDUs node. PdusFactory turns that node into a
 * PDU, which is registered on a new SnmpV1Message. Any mismatch throws StructureException, and
 * errors from PdusFactory pass through unchanged.
 */
using System;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Enumerator;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Factory;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Factory {

    /// <summary>
    /// SNMP Version 1-MessageのFactory
    /// </summary>
    public class SnmpV1MessageFactory : ISnmpMessageFactory {

        /// <summary>
        /// SNMPプロトコルメッセージを生成する
        /// </summary>
        /// <param name="i_snmpMessageByteArray">生成するSNMPメッセージのバイト列</param>
        /// <returns>生成したSNMPプロトコルメッセージ</returns>
        /// <exception cref="StructureException">メッセージの構造が不適切</exception>
        public ISnmpMessage Create(byte[] i_snmpMessageByteArray)
        {
            var tlvFactory = new TlvFactory();
            var enumerator = tlvFactory.Create(i_snmpMessageByteArray).GetEnumerator();

            enumerator.MoveNext();  // Sequence部へ移動

            if (enumerator.Current is Sequence)
            {
                enumerator.MoveNext();  // Version部へ移動

                // The version is checked again here, so a non-V1 message passed straight to this
                // factory fails with StructureException.
                if (enumerator.Current is Integer && ( enumerator.Current as Integer ).Value == (int)Constants.SnmpVersion.V1) {

                    enumerator.MoveNext();  // Community部へ

                    if (enumerator.Current is OctetString)
                    {
                        var community = (enumerator.Current as OctetString).ValueArray;

                        enumerator.MoveNext();  // Pdus部へ

                        var pduFactory = new PdusFactory();

                        // PdusFactory starts its own enumeration on this node, and nothing after
                        // the PDUs node is read.
                        AbstractPdus pdus = pduFactory.Create( enumerator.Current );

                        var snmpMessage = new SnmpV1Message( community );

                        snmpMessage.RegisterPdu( pdus );

                        return snmpMessage;
                    }
                    else
                        throw new StructureException();
                }
                else
                    throw new StructureException();
            }
            else
                throw new StructureException();
        }

    }

}
