/*
 * Models a complete SNMPv3 message whose scoped PDU data has already passed through a security
 * model, so it can be serialized but its PDU can no longer be read or edited. The constructor
 * takes every header value plus an IScopedPduData, such as an EncryptedPdu or a plaintext
 * ScopedPdu, and keeps copies. ToTlv nests msgID, msgMaxSize, msgFlags and msgSecurityModel in a
 * header sequence. That header sits between the version and the security parameters, and the
 * scoped PDU data follows them. GetLentghInByteArray and ToByteArray rebuild the TLV from the
 * stored fields on every call, while the PDU-editing members of the message interface are obsolete
 * errors that throw.
 */
using System;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.Security;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Integer = Selnevel.PelneNex.Protocol.Snmp.Tlv.Integer;
using OctetString = Selnevel.PelneNex.Protocol.Snmp.Tlv.OctetString;

namespace Selnevel.PelneNex.Protocol.Snmp.Message
{
    /// <summary>
    /// SNMPv3暗号化通信用フォーマットのメッセージクラス。
    /// </summary>
	public class SnmpV3CommunicationFormatMessage : ISnmpMessage, ITlvConvertable
    {
        /// <summary>
        /// 最大バイト数。
        /// </summary>
        public const int MAX_BINARY_LENGTH = int.MaxValue;

		/// <summary>
		/// SNMPバージョン番号を格納する変数。
		/// </summary>
		private const int m_snmpVersion = (int)Constants.SnmpVersion.V3;

		/// <summary>
		/// SNMPバージョン番号を表示するプロパティ。
		/// </summary>
		public int SnmpVersion { get { return m_snmpVersion; } }

        /// <summary>
        /// 暗号化処理後のScopedPduDataのPDUは閲覧できないので、このI/Fは使えません。
        /// </summary>
        [Obsolete("暗号化処理後のScopedPduDataのPDUは閲覧できないので、このI/Fは使えません", true)]
        public AbstractPdus Pdu { get { throw new InvalidOperationException(); } }

		/// <summary>
		/// メッセージ識別子を格納する変数。
		/// </summary>
		private int m_msgId;

		/// <summary>
		/// メッセージ識別子を表示するプロパティ。
		/// </summary>
		public int MsgId { get { return m_msgId; } set { m_msgId = value; } }

		/// <summary>
		/// メッセージサイズを格納する変数。
		/// </summary>
		private int m_msgMaxSize;

		/// <summary>
		/// メッセージサイズを表示するプロパティ。
		/// </summary>
		public int MsgMaxSize { get { return m_msgMaxSize; } }

		/// <summary>
		/// メッセージフラグを格納する変数。
		/// </summary>
		private Constants.MsgFlags m_msgFlags;

		/// <summary>
		/// メッセージフラグを表示するプロパティ。
		/// </summary>
		public Constants.MsgFlags MsgFlags { get { return m_msgFlags; } }

		/// <summary>
		/// セキュリティモデルを格納する変数。
		/// </summary>
		private Constants.SecurityModel m_securityModel;

		/// <summary>
		/// セキュリティモデルを表示するプロパティ。
		/// </summary>
		public Constants.SecurityModel SecurityModel { get { return m_securityModel; } }

		/// <summary>
		/// セキュリティパラメータを格納する変数。
		/// </summary>
		private byte[] m_securityParameters;

        /// <summary>
		/// セキュリティパラメータを表示するプロパティ。
		/// </summary>
		public byte[] SecurityParameters { get { return (byte[])m_securityParameters.Clone(); } }

		/// <summary>
		/// ScopedPduDataを格納する変数。
		/// </summary>
		private IScopedPduData m_iScopedPduData;

        /// <summary>
		/// ScopedPduDataを表示するプロパティ。
		/// </summary>
        public IScopedPduData ScopedPduData { get { return m_iScopedPduData;  } }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_msgId">メッセージ識別子。</param>
        /// <param name="i_msgMaxSize">メッセージサイズ。</param>
        /// <param name="i_msgFlags">メッセージフラグ。</param>
        /// <param name="i_securityModel">セキュリティモデル。</param>
        /// <param name="i_securityParameters">セキュリティパラメータ。</param>
        /// <param name="i_iScopedPduData">ScopedPduData。</param>
        public SnmpV3CommunicationFormatMessage(
            int i_msgId,
            int i_msgMaxSize,
            Constants.MsgFlags i_msgFlags,
            Constants.SecurityModel i_securityModel,
            byte[] i_securityParameters,
            IScopedPduData i_iScopedPduData)
        {
            // Both reference arguments are required; a null raises ArgumentNullException before
            // any field is set.
            if (i_securityParameters == null)
            {
                throw new ArgumentNullException();
            }
            if (i_iScopedPduData == null)
            {
                throw new ArgumentNullException();
            }

            // The numeric header values are stored as given and encoded as they are in ToTlv.
            m_msgId = i_msgId;
            m_msgMaxSize = i_msgMaxSize;
            m_msgFlags = i_msgFlags;
            m_securityModel = i_securityModel;
            m_securityParameters = (byte[])i_securityParameters.Clone();
            // The scoped PDU data is cloned through its own Clone. The ScopedPduData property then
            // returns this stored copy itself rather than a fresh one.
            m_iScopedPduData = (IScopedPduData)i_iScopedPduData.Clone();
        }

        /// <summary>
        /// 暗号化処理後のScopedPduDataにはPDUは登録できないので、このI/Fは使えません。
        /// </summary>
        /// <param name="i_pdu">PDU。</param>
        [Obsolete("暗号化処理後のScopedPduDataにはPDUは登録できないので、このI/Fは使えません", true)]
        public void RegisterPdu(AbstractPdus i_pdu)
        {
            // Direct calls fail to compile because of the error-level Obsolete attribute. The
            // throw is what a caller gets when the method is reached in a way the compiler does
            // not check, such as through an interface reference.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// 暗号化処理後のScopedPduDataにはVarBindを追加できないので、このI/Fは使えません。
        /// </summary>
        /// <param name="i_varBind">VarBind。</param>
        /// <param name="o_resultByteLength">VarBindを追加した後のバイト長格納先。</param>
        /// <returns>VarBindの追加に成功したか否か。成功時：true、失敗時：false。</returns>
        [Obsolete("暗号化処理後のScopedPduDataにはVarBindを追加できないので、このI/Fは使えません", true)]
        public bool AddVarBind(AbstractVarBind i_varBind, out int o_resultByteLength)
        {
            // As with RegisterPdu, this throw runs only when the call is not stopped at compile
            // time. The out parameter is never assigned because the method exits by exception.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// TLVに変換する。
        /// </summary>
        /// <returns>TLV。</returns>
        public ITlvComponent ToTlv()
        {
            // SNMPv3メッセージ仕様
            // https://tools.ietf.org/html/rfc3411#section-5
            //   SNMPv3Message ::=
            //      SEQUENCE {
            //          -- version-3 for this RFC
            //          msgVersion
            //              INTEGER ( 0 .. 2147483647 ),
            //          -- administrative parameters
            //          msgGlobalData
            //              HeaderData,
            //          -- security model-specific parameters
            //          msgSecurityParameters
            //              OCTET STRING,
            //          ScopedPDU
            //      }

            Sequence l_sequence = new Sequence();

            // msgVersion
            Integer l_integerMsgVersion = new Integer(m_snmpVersion);

            // msgGlobalData
            //   HeaderData ::=
            //      SEQUENCE {
            //          msgID INTEGER (0..2147483647),
            //          msgMaxSize INTEGER (484..2147483647),
            //          msgFlags OCTET STRING (SIZE(1)),
            //          msgSecurityModel INTEGER (1..2147483647)
            //      }

            // msgID
            Integer l_integerMsgID = new Integer(m_msgId);
            // msgMaxSize
            Integer l_integerMsgMaxSize = new Integer(m_msgMaxSize);
            // msgFlags
            OctetString l_octetStringMsgFlags = new OctetString(new byte[] { (byte)this.m_msgFlags });
            // msgSecurityModel
            Integer l_integerMsgSecurityModel = new Integer((int)m_securityModel);

            // msgGlobalData
            Sequence l_sequenceMsgGlobalData = new Sequence();
            // The header order is msgID, msgMaxSize, msgFlags and msgSecurityModel. msgFlags was
            // encoded above as a one-byte OctetString by casting the enum to byte, so only its low
            // 8 bits are written; for example, a flags value of 3 becomes the single byte 0x03.
            l_sequenceMsgGlobalData.Add(l_integerMsgID);
            l_sequenceMsgGlobalData.Add(l_integerMsgMaxSize);
            l_sequenceMsgGlobalData.Add(l_octetStringMsgFlags);
            l_sequenceMsgGlobalData.Add(l_integerMsgSecurityModel);

            // msgSecurityParameters
            OctetString l_octetStringMsgSecurityParameters = new OctetString(m_securityParameters);

            // ScopedPDU
            ITlvComponent l_tlvScopedPduData = m_iScopedPduData.ToTlv();

            // 組み立て
            l_sequence.Add(l_integerMsgVersion);
            // The top-level order is version, header sequence, security parameters and scoped PDU
            // data. A receiver decodes these by position, so they must stay in this order.
            l_sequence.Add(l_sequenceMsgGlobalData);
            l_sequence.Add(l_octetStringMsgSecurityParameters);
            // For an EncryptedPdu this is an OctetString, and for a ScopedPdu it is a Sequence.
            // The message adds whichever TLV the data produces without checking its kind.
            l_sequence.Add(l_tlvScopedPduData);

            return l_sequence;
        }

        /// <summary>
        /// バイト列の長さを返却する。
        /// </summary>
        /// <returns>バイト列の長さ。</returns>
        public int GetLentghInByteArray()
        {
            // This is the length of the entire message TLV, including the outer sequence header.
            return ToTlv().GetLentghInByteArray();
        }

        /// <summary>
        /// バイト列表現を返却する。最大バイト数を超える場合は例外を送出する。
        /// </summary>
        /// <returns>バイト列表現。</returns>
        public byte[] ToByteArray()
        {
            // The TLV is built once here to measure the length and built again for the return
            // value. Each call of ToByteArray therefore serializes the message twice.
            if (MAX_BINARY_LENGTH < GetLentghInByteArray())
            {
                // Thrown when the measured length exceeds MAX_BINARY_LENGTH; no bytes are returned
                // in that case.
                throw new InvalidOperationException();
            }
            // The bytes come from a fresh TLV built from the current field values, so a MsgId
            // changed through the setter is reflected here.
            return ToTlv().ToByteArray();
        }
    }
}
