/*
 * Turns the PDUs node of a parsed SNMP TLV tree into a typed PDU object. Create looks at the
 * node's type and routes it: trap PDUs go to createTrapPdu, GetBulk goes to createGetBulkPdu, and
 * the other request, response, inform, report and SNMPv2 trap PDUs go to createPdu. createPdu then
 * picks the concrete class through createPduInstance. Each builder starts a fresh depth-first
 * enumeration of the node, reads its children in a fixed order, and throws StructureException at
 * the first child of the wrong type. Every builder hands the last child to createVarBindList,
 * which builds one VarBind per child sequence through VarBindFactory.
 */
using System;
using System.Collections.Generic;

using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Enumerator;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using AbstractVarBind = Selnevel.PelneNex.Protocol.Snmp.Message.VarBind.AbstractVarBind;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Factory {

    /// <summary>
    /// SNMPプロトコルメッセージのPDUsのファクトリ
    /// </summary>
    public class PdusFactory {

        /// <summary>
        /// SNMPプロトコルメッセージのPDUsを生成する
        /// </summary>
        /// <param name="tlvPdusNode">PDUs部分のTLV構造</param>
        /// <returns>生成したSNMPメッセージのPDUs</returns>
        /// <exception cref="StructureException">TLV構造が不適切</exception>
        /// <exception cref="System.NotSupportedException">サポートしていないTLV構造が含まれる</exception>
        public AbstractPdus Create( ITlvComponent i_tlvPdusNode ) {
            // The first MoveNext positions on the node itself, so Current is the PDUs node and its
            // TLV type alone decides the branch.
            var enumerator = i_tlvPdusNode.GetEnumerator();

            enumerator.MoveNext();

            // GetResponse-PDU
            if( enumerator.Current is GetResponsePdu )
                return this.createPdu( i_tlvPdusNode );
            // GetRequest-PDU
            else if( enumerator.Current is GetRequestPdu )
                return this.createPdu( i_tlvPdusNode );
            // GetNextRequest-PDU
            else if( enumerator.Current is GetNextRequestPdu )
                return this.createPdu( i_tlvPdusNode );
            // SetRequest-PDU
            else if( enumerator.Current is SetRequestPdu )
                return this.createPdu( i_tlvPdusNode );
            // Trap-PDU
            else if( enumerator.Current is TrapPdu )
                return this.createTrapPdu( i_tlvPdusNode );
            // InformRequest-PDU
            else if( enumerator.Current is InformRequestPdu )
                return this.createPdu( i_tlvPdusNode );
            // Report-PDU
            else if( enumerator.Current is ReportPdu )
                return this.createPdu( i_tlvPdusNode );
            // SNMPv2 Trap PDU
            else if( enumerator.Current is SNMPv2TrapPdu )
                return this.createPdu( i_tlvPdusNode );
            // GetBulkRequest PDU
            else if( enumerator.Current is GetBulkPdu )
                return this.createGetBulkPdu( i_tlvPdusNode );
            // その他
            else
                throw new StructureException();
        }

        /// <summary>
        /// 指定されたTLV構造がSNMPプロトコルメッセージのPDUsとして適切かどうかを検証を行う
        /// </summary>
        /// <param name="i_tlvPdusNode">PDUs部分のTLV構造</param>
        /// <returns>検証結果(true:適切である、false:不適切)</returns>
        public bool ValidateStructure( ITlvComponent i_tlvPdusNode ) {
            // Validation is a full Create whose result is discarded. Any exception yields false,
            // including StructureException and the NotSupportedException that VarBindFactory
            // throws for an unsupported value.
            try {
                this.Create( i_tlvPdusNode );
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// PDU(TrapPDUを除く)を生成する
        /// </summary>
        /// <param name="tlvPduNode">PDU部分のTLV構造</param>
        /// <returns>生成したPDU</returns>
        private AbstractPdus createPdu( ITlvComponent i_tlvPdusNode ) {
            // The enumeration is depth-first, so the first MoveNext lands on the PDU node and the
            // second on its first child, request-id. Each later MoveNext steps to the next field,
            // because these integer fields have no children.
            var enumerator = i_tlvPdusNode.GetEnumerator();

            enumerator.MoveNext();  // Pdus部分へ
            enumerator.MoveNext();  // request-id部分へ
            // request-id
            var requestId = 0;
            // Fields must appear in the order request-id, error-status, error-index,
            // variable-bindings. A missing field or a wrong type at any position throws
            // StructureException.
            if( enumerator.Current is Integer ) {
                requestId = ( enumerator.Current as Integer ).Value;
                enumerator.MoveNext();  // error-status部分へ
                // error-status
                var errorStatus = 0;
                if( enumerator.Current is Integer ) {
                    errorStatus = ( enumerator.Current as Integer ).Value;
                    enumerator.MoveNext();  // error-index部分へ
                    // error-index
                    var errorIndex = 0;
                    if( enumerator.Current is Integer ) {
                        errorIndex = (enumerator.Current as Integer).Value;
                        enumerator.MoveNext();  // VarBindList部分へ

                        var varBindList = this.createVarBindList( enumerator.Current );

                        // The PDU node itself, not a child, decides which class createPduInstance
                        // builds. A Trap or GetBulk node reaching createPduInstance throws
                        // ArgumentException, because Create routes those to their own builders.
                        // The errorStatus integer is cast to the enum as read, so a code outside
                        // its named members is kept as a number.
                        return this.createPduInstance( i_tlvPdusNode, requestId, (Constants.ErrorStatus)errorStatus, errorIndex, varBindList );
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

        /// <summary>
        /// GetBulkRequest PDUを生成する
        /// </summary>
        /// <param name="tlvPduNode">PDU部分のTLV構造</param>
        /// <returns>生成したPDU</returns>
        private AbstractPdus createGetBulkPdu(ITlvComponent i_tlvPdusNode)
        {
            var enumerator = i_tlvPdusNode.GetEnumerator();

            enumerator.MoveNext();  // Pdus部分へ
            enumerator.MoveNext();  // request-id部分へ
            // request-id
            var requestId = 0;
            if( enumerator.Current is Integer ) {
                requestId = ( enumerator.Current as Integer ).Value;
                // In GetBulk, the two integers after request-id are non-repeaters and
                // max-repetitions. They sit where error-status and error-index sit in the other
                // PDUs, and they are passed to GetBulk as read.
                enumerator.MoveNext();  // non-repeaters部分へ
                // non-repeaters
                var nonRepeaters = 0;
                if (enumerator.Current is Integer)
                {
                    nonRepeaters = (enumerator.Current as Integer).Value;
                    enumerator.MoveNext();  // max-repetitions部分へ
                    // max-repetitions
                    var maxRepetitions = 0;
                    if (enumerator.Current is Integer)
                    {
                        maxRepetitions = (enumerator.Current as Integer).Value;
                        enumerator.MoveNext();  // VarBindList部分へ

                        var varBindList = this.createVarBindList(enumerator.Current);

                        return new GetBulk(requestId, nonRepeaters, maxRepetitions, varBindList);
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

        /// <summary>
        /// Trap-PDUを生成する
        /// </summary>
        /// <param name="tlvPduNode">PDU部分のTLV構造</param>
        /// <returns>生成したPDU</returns>
        private AbstractPdus createTrapPdu( ITlvComponent i_tlvPdusNode ) {
            // Follows the SNMPv1 Trap-PDU layout: enterprise OID, agent address, generic-trap,
            // specific-trap, time-stamp, and then the VarBind list. Each field must have the
            // expected TLV type, or StructureException is thrown.
            var enumerator = i_tlvPdusNode.GetEnumerator();

            enumerator.MoveNext();  // Pdus部分へ
            enumerator.MoveNext();  //Enterprise部分へ
            // Enterpris
            uint[] enterprise = null;
            if( enumerator.Current is ObjectIdentifier ) {
                // enterprise holds the OID arcs as unsigned integers; agentAddr below is the byte
                // array held by the IpAddress node.
                enterprise = ( enumerator.Current as ObjectIdentifier ).ValueArray;
                enumerator.MoveNext();  // Agent-addr部分へ
                // Agent-addr
                byte[] agentAddr = null;
                if( enumerator.Current is IpAddress ) {
                    agentAddr = ( enumerator.Current as IpAddress ).ValueArray;
                    enumerator.MoveNext();  // Generic-trap部分へ
                    // generic-trap
                    int genericTrap = 0;
                    if( enumerator.Current is Integer ) {
                        genericTrap = ( enumerator.Current as Integer ).Value;
                        enumerator.MoveNext();  // Specific-trap部分へ
                        // Specific-tRAP
                        int specificTrap = 0;
                        if( enumerator.Current is Integer ) {
                            specificTrap = (enumerator.Current as Integer).Value;
                            enumerator.MoveNext();  // Time-stamp部分へ
                            // Time-stamp
                            uint timeStamp = 0;
                            if( enumerator.Current is TimeTicks ) {
                                timeStamp = (enumerator.Current as TimeTicks).Value;

                                enumerator.MoveNext();  // VarBindList部分へ
                                var varBindList = this.createVarBindList( enumerator.Current );

                                // genericTrap is cast to GenericTrap as read, so a value outside
                                // its named members is kept as a number.
                                return new Trap( enterprise, agentAddr, (Constants.GenericTrap)genericTrap, specificTrap, timeStamp, varBindList );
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
                else
                    throw new StructureException();
            }
            else
                throw new StructureException();
        }

        /// <summary>
        /// VarBindListを作成する
        /// </summary>
        /// <param name="tlvVarBindListNode">VarBindList部分のTLV構造</param>
        /// <returns>生成したVarBindのリスト</returns>
        /// <exception cref="StructureException">TLV構造が不適切</exception>
        private List<AbstractVarBind> createVarBindList( ITlvComponent i_tlvVarBindListNode ) {
            // A fresh enumerator over the VarBindList node. The first MoveNext lands on the list
            // sequence itself and the second on its first VarBind. An empty list has no second
            // node and returns no entries.
            var enumerator = i_tlvVarBindListNode.GetEnumerator();
            enumerator.MoveNext();  // VarBindList部(Sequence)へ

            var varBindList = new List<AbstractVarBind>();

            if( enumerator.Current is Sequence ) {

                if( enumerator.MoveNext() ) {  // VarBind部(Sequence)へ

                    var varBindFactory = new VarBindFactory();

                    // After each VarBind is built, SkipChildren jumps past that VarBind's OID and
                    // value nodes to the next one, and it returns false when none remains, so
                    // three VarBind sequences yield three entries. The cast relies on the
                    // enumerator being a DepthFirstOrder. Exceptions from VarBindFactory propagate
                    // unchanged.
                    do {
                        varBindList.Add( varBindFactory.Create( enumerator.Current ) );
                    } while( ( enumerator as DepthFirstOrder).SkipChildren() );

                }

                return varBindList;

            } else
                throw new StructureException();
        }

        /// <summary>
        /// PDUのインスタンスを生成する
        /// </summary>
        /// <param name="tlvPduNode">PDU部分のTLV構造</param>
        /// <param name="requestId">request-id</param>
        /// <param name="errorStatus">error-status</param>
        /// <param name="errorIndex">error-index</param>
        /// <param name="varBindList">varBindList</param>
        /// <returns>生成したPDU</returns>
        private AbstractPdu createPduInstance( ITlvComponent i_tlvPduNode, int i_requestId, Constants.ErrorStatus i_errorStatus, int i_errorIndex, IList<AbstractVarBind> i_varBindList ) {
            // GetResponse-PDU
            if( i_tlvPduNode is GetResponsePdu )
                return new GetResponse( i_requestId, i_errorStatus, i_errorIndex, i_varBindList );
            // GetRequest-PDU
            else if( i_tlvPduNode is GetRequestPdu )
                return new GetRequest( i_requestId, i_errorStatus, i_errorIndex, i_varBindList ) ;
            // GetNextRequest-PDU
            else if( i_tlvPduNode is GetNextRequestPdu )
                return new GetNextRequest(i_requestId, i_errorStatus, i_errorIndex, i_varBindList );
            // SetRequest-PDU
            else if( i_tlvPduNode is SetRequestPdu )
                return new SetRequest( i_requestId, i_errorStatus, i_errorIndex, i_varBindList );
            // Trap-PDU
            else if( i_tlvPduNode is TrapPdu )
                throw new System.ArgumentException();
            // InformRequest-PDU
            else if( i_tlvPduNode is InformRequestPdu )
                return new InformRequest( i_requestId, i_errorStatus, i_errorIndex, i_varBindList );
            // Report-PDU
            else if( i_tlvPduNode is ReportPdu )
                return new Report( i_requestId, i_errorStatus, i_errorIndex, i_varBindList );
            // SNMPv2 Trap PDU
            else if( i_tlvPduNode is SNMPv2TrapPdu )
                return new SNMPv2Trap( i_requestId, i_errorStatus, i_errorIndex, i_varBindList );
            // GetBulkRequest PDU
            else if( i_tlvPduNode is GetBulkPdu )
                throw new System.ArgumentException();
            // その他
            else
                throw new StructureException();
        }

    }

}
