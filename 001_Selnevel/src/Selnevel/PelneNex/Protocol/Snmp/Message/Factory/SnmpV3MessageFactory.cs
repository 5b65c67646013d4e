/*
 * Builds an SNMPv3 message object from raw bytes, without decrypting anything or checking
 * security. It walks the message in order: outer Sequence, version equal to V3, and a header
 * Sequence holding the message id, maximum size, flags and security model. Next come the security
 * parameters, kept as opaque bytes, and finally the scoped PDU. The Privacy flag decides whether
 * the scoped PDU is kept as plaintext encoding or as encrypted bytes. All parts go into one
 * SnmpV3CommunicationFormatMessage.
 */
using System;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Enumerator;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Factory;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.Security;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Factory {

    /// <summary>
    /// SNMPプロトコル Version 3-MessageのFactory
    /// </summary>
    public class SnmpV3MessageFactory : ISnmpMessageFactory {

        /// <summary>
        /// SNMPプロトコルメッセージを生成する
        /// </summary>
        /// <param name="i_snmpMessageByteArray">生成するSNMPメッセージのバイト列</param>
        /// <returns>生成したSNMPプロトコルメッセージ</returns>
        /// <exception cref="StructureException">メッセージの構造が不適切</exception>
        public ISnmpMessage Create(byte[] i_snmpMessageByteArray) {
            var tlvFactory = new TlvFactory();
            var enumerator = tlvFactory.Create( i_snmpMessageByteArray ).GetEnumerator();

            enumerator.MoveNext();  // Sequence部へ移動

            // 全体構造がSequenceであること
            if ( enumerator.Current is Sequence ) {
                enumerator.MoveNext();  // Version部へ移動

                // SNMP Version3であること
                if( enumerator.Current is Integer && ( enumerator.Current as Integer ).Value == (int)Constants.SnmpVersion.V3 ) {
                    enumerator.MoveNext();  // HeaderData部へ

                    if( !( enumerator.Current is Sequence ) )
                        throw new StructureException();

                    // The header is a Sequence with children, so the next depth-first step enters
                    // it and lands on msgID.
                    enumerator.MoveNext();  // Header::MsgID部へ

                    if( !( enumerator.Current is Integer ) )
                        throw new StructureException();
                    var msgId = ( enumerator.Current as Integer ).Value;

                    enumerator.MoveNext();  // Header::MsgMaxSize部へ

                    if( !( enumerator.Current is Integer ) )
                        throw new StructureException();
                    var msgMaxSize = ( enumerator.Current as Integer ).Value;

                    enumerator.MoveNext();  // Header::flags部へ

                    if( !( enumerator.Current is OctetString ) )
                        throw new StructureException();
                    // Only the first byte of the flags string is used; it is cast to MsgFlags and
                    // tested bitwise below.
                    var msgFlags = (Constants.MsgFlags)( enumerator.Current as OctetString ).ValueArray[ 0 ];

                    enumerator.MoveNext();  // Header::SecurityModel部へ

                    if( !( enumerator.Current is Integer ) )
                        throw new StructureException();
                    var securityModel = (Constants.SecurityModel)( enumerator.Current as Integer ).Value;

                    enumerator.MoveNext();  // securityparameters部へ

                    // securityparameters部をバイト列として取り出す
                    if( !( enumerator.Current is OctetString ) )
                        throw new StructureException();
                    // Security parameters are not interpreted here. Clone gives the message its
                    // own array, separate from the one ValueArray returned.
                    var securityParameters = (byte[])( enumerator.Current as OctetString ).ValueArray.Clone();

                    enumerator.MoveNext();  // ScopedPdu部へ

                    // With the Privacy bit clear, the current node is the plaintext scoped PDU,
                    // re-encoded with ToByteArray. With it set, the node must be an OctetString,
                    // and its contents are kept undecrypted in an EncryptedPdu.
                    IScopedPduData scopedPduData;
                    // 暗号化されていない場合
                    if( ( Constants.MsgFlags.Privacy & msgFlags ) == 0 )
                        scopedPduData = new ScopedPdu( enumerator.Current.ToByteArray() );
                    // 暗号化されている場合
                    else {
                        // encryptedPduをバイト列として取り出す
                        if( !( enumerator.Current is OctetString ) )
                            throw new StructureException();
                        var encryptedPdu = (byte[])( enumerator.Current as OctetString ).ValueArray.Clone();
                        enumerator.MoveNext();  // ScopedPdu部へ
                        scopedPduData = new EncryptedPdu( encryptedPdu );
                    }
                        
                    return new SnmpV3CommunicationFormatMessage( msgId, msgMaxSize
                                                                   , msgFlags
                                                                   , securityModel
                                                                   , securityParameters
                                                                   , scopedPduData );
                }
                else
                    throw new StructureException();
            }
            else
                throw new StructureException();
        }

    }

}
