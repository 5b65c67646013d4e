/*
 * Turns one VarBind node of a TLV tree, a Sequence holding an object identifier and a value, into
 * the matching typed VarBind object. Create walks the node depth-first and takes the OID arcs. It
 * then tests the value node against each supported TLV type in turn and wraps the value together
 * with the OID. ValidateStructure visits the same three positions but only checks their shape and
 * builds nothing. PdusFactory calls Create once for each entry of a VarBindList.
 */
using System;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Enumerator;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Factory {
	/// <summary>
	/// VarBindのファクトリ
	/// </summary>
	public class VarBindFactory {

        /// <summary>
        /// SNMPプロトコルメッセージのVarBind部分を生成する
        /// </summary>
        /// <param name="i_tlvNode">VarBind部分のTLV構造</param>
        /// <returns>生成したSNMPメッセージのVarBind</returns>
        /// <exception cref="StructureException">TLV構造が不適切</exception>
        /// <exception cref="System.NotSupportedException">サポートしていないTLV構造が含まれる</exception>
        public VarBind.AbstractVarBind Create( ITlvComponent i_tlvNode )
        {
            var enumerator = i_tlvNode.GetEnumerator();

            enumerator.MoveNext();  // Sequence部へ移動

            if (enumerator.Current is Sequence)
            {
                enumerator.MoveNext();  // ObjectIdentifier部へ移動

                if (enumerator.Current is ObjectIdentifier)
                {
                    // These arcs name the variable; an ObjectIdentifier in the next node would be
                    // the variable's value instead.
                    var objectIdentifier = (enumerator.Current as ObjectIdentifier).ValueArray;

                    enumerator.MoveNext();  // Value部へ移動

                    // The value types are tried in the order below, and the first match wins.
                    // Null, NoSuchObject, NoSuchInstance and EndOfMibView carry no value, so their
                    // VarBinds hold only the OID. A value node of any unlisted type throws
                    // NotSupportedException, while a wrong outer shape throws StructureException.
                    Counter32 counter32;
                    Counter64 counter64;
                    Gauge32 gauge32;
                    Integer integer;
                    IpAddress ipAddress;
                    ObjectIdentifier objectIdentifierdata;
                    OctetString octetString;
                    Opaque opaque;
                    TimeTicks timeTicks;

                    // Couner32
                    if ( ( counter32 = enumerator.Current as Counter32 ) != null )
                        return new VarBind.Counter32( objectIdentifier, counter32.Value );
                    // Couner64
                    else if ( ( counter64 = enumerator.Current as Counter64 ) != null )
                        return new VarBind.Counter64( objectIdentifier, counter64.Value );
                    // Gauge32
                    else if ( ( gauge32 = enumerator.Current as Gauge32 ) != null )
                        return new VarBind.Gauge32( objectIdentifier, gauge32.Value );
                    // Integer
                    else if ( ( integer = enumerator.Current as Integer) != null )
                        return new VarBind.Integer( objectIdentifier, integer.Value );
                    // IpAddress
                    else if ( ( ipAddress = enumerator.Current as IpAddress ) != null )
                        return new VarBind.IpAddress( objectIdentifier, ipAddress.ValueArray );
                    // Null
                    else if( enumerator.Current is Null )
                        return new VarBind.Null( objectIdentifier );
                    // ObjectIdentifier
                    else if ( ( objectIdentifierdata = enumerator.Current as ObjectIdentifier ) != null )
                        return new VarBind.ObjectIdentifier( objectIdentifier, objectIdentifierdata.ValueArray );
                    // OctetString
                    else if ( ( octetString = enumerator.Current as OctetString ) != null )
                        return new VarBind.OctetString( objectIdentifier, octetString.ValueArray );
                    // Opaque
                    else if ( ( opaque = enumerator.Current as Opaque ) != null )
                        return new VarBind.Opaque( objectIdentifier, opaque.ValueArray );
                    // TimeTicks
                    else if ( ( timeTicks = enumerator.Current as TimeTicks ) != null )
                        return new VarBind.TimeTicks( objectIdentifier, timeTicks.Value );
                    // NoSuchObject
                    else if( enumerator.Current is NoSuchObject )
                        return new VarBind.NoSuchObject( objectIdentifier );
                    // NoSuchInstance
                    else if( enumerator.Current is NoSuchInstance )
                        return new VarBind.NoSuchInstance( objectIdentifier );
                    // EndOfMibView
                    else if( enumerator.Current is EndOfMibView )
                        return new VarBind.EndOfMibView( objectIdentifier );
                    // その他
                    else
                        throw new NotSupportedException();
                }
                else
                    throw new StructureException();
            }
            else
                throw new StructureException();
        }

        /// <summary>
        /// 指定されたTLV構造がSNMPプロトコルメッセージのVarBindとして適切かどうかを検証を行う
        /// </summary>
        /// <param name="i_tlvNode">検証する構造</param>
        /// <returns>検証結果(true:適切である、false:不適切)</returns>
        public bool ValidateStructure( ITlvComponent i_tlvNode ) {
            // Returns false instead of throwing when the Sequence or OID is missing, and when the
            // value node is NotSupported or a constructed TLV. It does not build the VarBind, so
            // it does not test whether Create recognises the value's type.
            var enumerator = i_tlvNode.GetEnumerator();

            enumerator.MoveNext();  // Sequence部へ移動

            if( enumerator.Current is Sequence ) {
                enumerator.MoveNext();  // ObjectIdentifier部へ移動

                if( enumerator.Current is ObjectIdentifier ) {
                    // The value is the node right after the OID, reached in one depth-first step.
                    enumerator.MoveNext();  // value部へ移動

                    // NotSupported、AbstractConstructorTlvはエラーとする
                    if( enumerator.Current is NotSupported )
                        return false;
                    else if( enumerator.Current is AbstractConstructorTlv )
                        return false;
                    else
                        return true;
                }
                else
                    return false;
            }
            else
                return false;
        } 

	}

}
