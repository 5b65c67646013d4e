/*
 * Reads just enough of an SNMP message to find its version, then delegates the full parse to a
 * version-specific factory. Create parses the bytes into a TLV tree and requires an outer Sequence
 * whose first child is an Integer. It passes that Integer to CreateSubFactory, which returns the
 * SNMPv1 or SNMPv3 factory. The chosen factory parses the same byte array again from the start.
 */
using System;

using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Enumerator;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Factory;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Factory {
	
	/// <summary>
	/// SNMPプロトコルメッセージのファクトリ
	/// </summary>
	public class SnmpMessageFactory : ISnmpMessageFactory {

        /// <summary>
        /// SNMPプロトコルメッセージを生成する
        /// </summary>
        /// <param name="i_snmpMessageByteArray">生成するSNMPメッセージのバイト列</param>
        /// <returns>生成したSNMPプロトコルメッセージ</returns>
        /// <exception cref="StructureException">メッセージの構造が不適切</exception>
        public ISnmpMessage Create(byte[] i_snmpMessageByteArray)
        {
            var tlvFactory = new TlvFactory();
            var enumerator = tlvFactory.Create( i_snmpMessageByteArray ).GetEnumerator();

            enumerator.MoveNext();  // Sequence部へ移動

            if (enumerator.Current is Sequence)
            {
                enumerator.MoveNext();  // Version部へ移動

                if (enumerator.Current is Integer) {
                    // The sub-factory receives the original bytes rather than the parsed tree, so
                    // the message is parsed twice and the Sequence and version checks are repeated
                    // there.
                    return CreateSubFactory(enumerator.Current).Create(i_snmpMessageByteArray);
                }
                else
                    throw new StructureException();
            }
            else
                throw new StructureException();
        }

        /// <summary>
        /// 適切なFactoryをセットアップする
        /// </summary>
        /// <param name="i_tlvVersionNode">バージョンのTLV構造ノード</param>
        /// <returns>バージョンに応じたSNMPプロトコルメッセージのファクトリ</returns>
        /// <exception cref="StructureException">メッセージの構造が不適切</exception>
        private ISnmpMessageFactory CreateSubFactory(ITlvComponent i_tlvVersionNode)
        {
            // Only the V1 and V3 values of SnmpVersion are accepted. Any other version number
            // throws NotSupportedException rather than StructureException, which lets a caller
            // tell a well-formed message of another version from a malformed one.
            var data = i_tlvVersionNode as Integer;
            if (data != null) {

                // SNMPv1
                if (data.Value == (int)Constants.SnmpVersion.V1)
                {
                    return new SnmpV1MessageFactory();
                }
                // SNMPv3
                else if (data.Value == (int)Constants.SnmpVersion.V3)
                {
                    return new SnmpV3MessageFactory();
                }
                // その他
                else
                    throw new NotSupportedException("");
            }
            else
                throw new StructureException();
        }

	}

}
