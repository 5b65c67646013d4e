/*
 * Represents an unencrypted scoped PDU made of a context engine ID, a context name and an inner
 * PDU. It is either built from those parts or parsed from bytes, and it is turned back into a TLV
 * sequence in the same order. The parsing constructor walks the components produced by TlvFactory
 * and hands the fourth one to PdusFactory; a mismatch in any of the first three raises
 * StructureException. Arrays and the PDU are copied on the way in and out, so an instance shares
 * no mutable state with its callers. Size is found by serializing the TLV.
 */
using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Snmp.Message.Factory;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Factory;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security
{
    /// <summary>
    /// SNMPv3暗号化されていないScopedPduクラス。
    /// </summary>
    public class ScopedPdu : IScopedPduData
    {
        /// <summary>
        /// コンテキストエンジンIDを格納する変数。
        /// </summary>
        private byte[] m_contextEngineId;

        /// <summary>
        /// コンテキストエンジンIDを表示するプロパティ。
        /// </summary>
        public byte[] ContextEngineId { get { return (byte[])m_contextEngineId.Clone(); } }

        /// <summary>
        /// コンテキストNAMEを格納する変数。
        /// </summary>
        private byte[] m_contextName;

        /// <summary>
        /// コンテキストNAMEを表示するプロパティ。
        /// </summary>
		public byte[] ContextName { get { return (byte[])m_contextName.Clone(); } }

		/// <summary>
		/// ScopedPduの中のData部分を表現する変数。
		/// </summary>
        /// <remarks>
        /// SNMPv2cと同じフォーマット。
        /// </remarks>
		private AbstractPdus m_data;

		/// <summary>
		/// ScopedPduの中のData部分を表現するプロパティ。
		/// </summary>
		public AbstractPdus Data { get { return (AbstractPdus)m_data.Clone(); } }

        /// <summary>
        /// フィールドPDU付きコンストラクタ。
        /// </summary>
        /// <param name="i_contextEngineId">コンテキストエンジンID。</param>
		/// <param name="i_contextName">コンテキストNAME。</param>
        /// <param name="i_pdu">PDU。</param>
        public ScopedPdu(byte[] i_contextEngineId, byte[] i_contextName, AbstractPdus i_pdu)
        {
            // All three parts are required; a null for any of them raises ArgumentNullException
            // before any field is assigned.
            if (i_contextEngineId == null)
            {
                throw new ArgumentNullException();
            }
            if (i_contextName == null)
            {
                throw new ArgumentNullException();
            }
            if (i_pdu == null)
            {
                throw new ArgumentNullException();
            }

            m_contextEngineId = (byte[])i_contextEngineId.Clone();
            m_contextName = (byte[])i_contextName.Clone();
            // The PDU is cloned, so later changes to the caller's PDU object do not reach this
            // instance.
            m_data = (AbstractPdus)i_pdu.Clone();
        }

        /// <summary>
        /// TLVコンストラクタ。
        /// </summary>
		/// <param name="i_byteArray">バイト列。</param>
        /// <exception cref="StructureException">SNMPメッセージフォーマットが一致しない場合。</exception>
        public ScopedPdu(byte[] i_byteArray)
        {
            // Components are read in enumeration order. The code expects the enclosing Sequence
            // first, then the contextEngineID OctetString, then the contextName OctetString, and
            // then the PDU component.
            IEnumerator<ITlvComponent> l_enumerator = new TlvFactory().Create(i_byteArray).GetEnumerator();

            l_enumerator.MoveNext();
            if (l_enumerator.Current is Sequence)
            {
                l_enumerator.MoveNext();
                // The second component must be an OctetString; its value becomes the context
                // engine ID.
                if (l_enumerator.Current is OctetString l_octetStringContextEngineID)
                {
                    byte[] l_contextEngineID = (byte[])l_octetStringContextEngineID.ValueArray.Clone();

					l_enumerator.MoveNext();
					// The third component must also be an OctetString; its value becomes the
					// context name.
					if (l_enumerator.Current is OctetString l_octetStringContextName)
					{
						byte[] l_contextName = (byte[])l_octetStringContextName.ValueArray.Clone();

						l_enumerator.MoveNext();
						// The fourth component is passed to PdusFactory, which picks the concrete
						// PDU type; any exception it raises propagates out of this constructor.
						AbstractPdus l_pdu = new PdusFactory().Create(l_enumerator.Current);
						// Fields are assigned only here, after all four parts have been read, so
						// every other path ends in a StructureException.
						m_contextEngineId = (byte[])l_contextEngineID.Clone();
						m_contextName = (byte[])l_contextName.Clone();
						m_data = (AbstractPdus)l_pdu.Clone();

						return;
					}

					// Reached when the third component is not an OctetString.
					throw new StructureException();
                }

                // Reached when the second component is not an OctetString.
                throw new StructureException();
            }

            // Reached when the first component is not a Sequence, for example bytes that decode to
            // a leading Integer.
            throw new StructureException();
        }

        /// <summary>
        /// クローンを生成する。
        /// </summary>
        /// <returns>クローン</returns>
        public object Clone()
        {
            // Each part is copied here and copied again by the constructor, so the clone is fully
            // independent of this instance.
            return new ScopedPdu((byte[])m_contextEngineId.Clone(), (byte[])m_contextName.Clone(), (AbstractPdus)m_data.Clone());
        }

        /// <summary>
        /// TLVに変換して返却する。
        /// </summary>
        /// <returns>変換したTLV。</returns>
        public ITlvComponent ToTlv()
        {
            // SNMPv3メッセージ仕様
            // https://tools.ietf.org/html/rfc3411#section-5
            //   ScopedPduData ::=
            //      CHOICE {
            //          plaintext
            //              ScopedPDU,
            //          encryptedPDU
            //              OCTET STRING
            //      }
            //   ScopedPDU ::=
            //      SEQUENCE {
            //          contextEngineID  OCTET STRING,
            //                       -- ::= (engineID of the entity generating the PDU)
            //          contextName      OCTET STRING,
            //                       -- ::= DisplayString (from SNMPv2-TC)
            //          data             ANY -- e.g., PDUs as defined in [RFC3416]
            //      }

            Sequence l_sequence = new Sequence();

            // contextEngineID
            OctetString l_octetStringContextEngineId = new OctetString(m_contextEngineId);
            // contextName
            OctetString l_octetStringContextName = new OctetString(m_contextName);
            // pdu
            ITlvComponent l_tlvPdu = m_data.ToTlv();

            // The order must match what the parsing constructor expects (engine ID, then name,
            // then PDU). Reordering these calls would make the parsing constructor fail on this
            // object's own output.
            l_sequence.Add(l_octetStringContextEngineId);
            l_sequence.Add(l_octetStringContextName);
            l_sequence.Add(l_tlvPdu);

            return l_sequence;
        }

        /// <summary>
        /// バイト数を返却する。
        /// </summary>
        /// <returns>バイト数。</returns>
        public int GetLentghInByteArray()
        {
            // The count covers the outer sequence header as well as the three contained TLVs,
            // because it is the length of the fully serialized form.
            return ToTlv().ToByteArray().Length;
        }
    }
}
