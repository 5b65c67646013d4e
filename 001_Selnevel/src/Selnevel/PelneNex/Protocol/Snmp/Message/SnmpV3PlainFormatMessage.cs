/*
 * Assembles an SNMPv3 message before any security model is applied. Header fields, security
 * parameters, context engine ID and context name are fixed at construction; the PDU is registered
 * afterwards and then filled with VarBinds. The class cannot serialize itself, because ToTlv and
 * ToByteArray are obsolete errors that throw. GetLentghInByteArray builds the same layout as the
 * communication-format message, wrapping the context fields and PDU in a temporary ScopedPdu, in
 * order to measure the size. AddVarBind relies on that measurement to decide whether a VarBind
 * still fits, so RegisterPdu must be called before either of them.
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
    /// SNMPv3セキュリティモデル適用前フォーマットのメッセージクラス。
    /// </summary>
	public class SnmpV3PlainFormatMessage : ISnmpMessage, ITlvConvertable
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
		/// PDUを格納する変数。
		/// </summary>
		private AbstractPdus m_pdu;

		/// <summary>
		/// PDUを表示するプロパティ。
		/// </summary>
		public AbstractPdus Pdu
		{
			get
			{
				// Until RegisterPdu runs there is no PDU, so reading the property throws
				// InvalidOperationException instead of returning null.
				if (m_pdu == null)
				{
					throw new InvalidOperationException();
				}
				// This returns the stored PDU itself, not a copy. Changes made through this
				// reference, as AddVarBind makes, alter the message.
				return m_pdu;
			}
		}

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		/// <param name="i_msgId">メッセージ識別子。</param>
		/// <param name="i_msgMaxSize">メッセージサイズ。</param>
		/// <param name="i_msgFlags">メッセージフラグ。</param>
		/// <param name="i_securityModel">セキュリティモデル。</param>
		/// <param name="i_securityParameters">セキュリティパラメータ。</param>
		/// <param name="i_contextEngineId">コンテキストエンジンID。</param>
        /// <param name="i_contextName">コンテキストNAME。</param>
        public SnmpV3PlainFormatMessage(
            int i_msgId, 
            int i_msgMaxSize, 
            Constants.MsgFlags i_msgFlags, 
            Constants.SecurityModel i_securityModel, 
            byte[] i_securityParameters,
            byte[] i_contextEngineId,
            byte[] i_contextName)
		{
            // All three arrays are required; a null for any of them raises ArgumentNullException
            // before any field is set.
            if (i_securityParameters == null)
            {
                throw new ArgumentNullException();
            }
            if (i_contextEngineId == null)
            {
                throw new ArgumentNullException();
            }
            if (i_contextName == null)
            {
                throw new ArgumentNullException();
            }

			// The header values are kept as given. They are encoded only when GetLentghInByteArray
			// assembles the temporary TLV.
			m_msgId = i_msgId;
			m_msgMaxSize = i_msgMaxSize;
			m_msgFlags = i_msgFlags;
			m_securityModel = i_securityModel;
            m_securityParameters = (byte[])i_securityParameters.Clone();
            m_contextEngineId = (byte[])i_contextEngineId.Clone();
            m_contextName = (byte[])i_contextName.Clone();
		}

        /// <summary>
		/// PDUを登録する。
		/// </summary>
		/// <param name="i_pdu">PDU。</param>
		public void RegisterPdu(AbstractPdus i_pdu)
        {
            // A null PDU is rejected, so once registration succeeds m_pdu stays non-null.
            if (i_pdu == null)
            {
                throw new ArgumentNullException();
            }
            // The PDU is cloned, so VarBinds added later go into the message's own copy and the
            // caller's object is unchanged. Registering again replaces the previous PDU along with
            // its VarBinds.
            m_pdu = (AbstractPdus)i_pdu.Clone();
        }

        /// <summary>
		/// VarBindを追加する。
		/// </summary>
		/// <param name="i_varBind">VarBind。</param>
        /// <param name="o_resultByteLength">VarBindを追加した後のバイト長格納先。</param>
		/// <returns>VarBindの追加に成功したか否か。成功時：true、失敗時：false。</returns>
		public bool AddVarBind(AbstractVarBind i_varBind, out int o_resultByteLength)
        {
            // A null VarBind is rejected before any size is measured.
            if (i_varBind == null)
            {
                throw new ArgumentNullException();
            }

            // The check compares the current message size plus the VarBind's own encoded size with
            // MAX_BINARY_LENGTH. For example, 300 bytes plus a 20-byte VarBind gives 320, which is
            // under the limit, so the VarBind is added. If no PDU is registered, measuring the
            // message throws ArgumentNullException from the ScopedPdu constructor.
            if (GetLentghInByteArray() + i_varBind.GetLentghInByteArray() < MAX_BINARY_LENGTH)
            {
                // The VarBind is added to the registered PDU in place through the Pdu property.
                Pdu.AddVarBind(i_varBind);
                // The reported length is recomputed from the updated message rather than summed,
                // because enclosing length headers can grow when their contents get longer.
                o_resultByteLength = GetLentghInByteArray();
                return true;
            }

            // On rejection the message is left unchanged and its current length is still reported
            // through the out parameter.
            o_resultByteLength = GetLentghInByteArray();
            return false;
        }

        /// <summary>
        /// TLVに変換する。このクラスでは使えません。
        /// </summary>
        /// <returns>TLV。</returns>
        [Obsolete("このクラスはセキュリティモデル適用前の状態なので、Tlvに変換できません。セキュリティモデルを適用して得られる、SnmpV3CommunicationFormatMessageをTlvに変換してください。", true)]
        public ITlvComponent ToTlv()
        {
            // Direct calls are blocked at compile time; this throw runs only on paths the compiler
            // does not check.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// バイト列の長さを返却する。
        /// </summary>
        /// <returns>バイト列の長さ。</returns>
        public int GetLentghInByteArray()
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
            // The header layout and order are the same as in the communication-format message's
            // ToTlv, so the size is measured on the same structure, including the one-byte cast of
            // msgFlags.
            l_sequenceMsgGlobalData.Add(l_integerMsgID);
            l_sequenceMsgGlobalData.Add(l_integerMsgMaxSize);
            l_sequenceMsgGlobalData.Add(l_octetStringMsgFlags);
            l_sequenceMsgGlobalData.Add(l_integerMsgSecurityModel);

            // msgSecurityParameters
            OctetString l_octetStringMsgSecurityParameters = new OctetString(m_securityParameters);

            // ScopedPdu を表現する TLV
            ITlvComponent l_tlvScopedPduData = new ScopedPdu(m_contextEngineId, m_contextName, m_pdu).ToTlv();

            // 組み立て
            l_sequence.Add(l_integerMsgVersion);
            // The scoped PDU part is a ScopedPdu built from the context fields and the PDU. Its
            // constructor copies all three, so measuring never changes the registered PDU.
            l_sequence.Add(l_sequenceMsgGlobalData);
            l_sequence.Add(l_octetStringMsgSecurityParameters);
            l_sequence.Add(l_tlvScopedPduData);

            // Only the length is returned; the assembled sequence is discarded after each call.
            return l_sequence.GetLentghInByteArray();
        }

        /// <summary>
        /// バイト列表現を返却する。
        /// </summary>
        /// <returns>バイト列表現。</returns>
        [Obsolete("このクラスはセキュリティモデル適用前の状態なので、バイト列化できません。セキュリティモデルを適用して得られる、SnmpV3CommunicationFormatMessageをバイト列化してください。", true)]
        public byte[] ToByteArray()
        {
            // Only code that avoids the compile-time error reaches this throw.
            throw new InvalidOperationException();
        }
    }
}
