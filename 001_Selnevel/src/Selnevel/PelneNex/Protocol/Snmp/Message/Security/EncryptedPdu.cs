/*
 * Holds an already-encrypted scoped PDU as an opaque byte array and emits it as one OctetString
 * TLV. The constructor copies the array on the way in and the property copies it on the way out,
 * so callers never share the stored buffer. Length and cloning are both derived from that stored
 * array.
 */
using System;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security
{
    /// <summary>
    /// SNMPv3暗号化されたScopedPduクラス。
    /// </summary>
    public class EncryptedPdu : IScopedPduData
    {
        /// <summary>
        /// 暗号化されたScopedPduを格納する変数。
        /// </summary>
        private byte[] m_encryptedPduData;

        /// <summary>
        /// 暗号化されたScopedPduを表示するプロパティ。
        /// </summary>
        public byte[] EncryptedPduData { get { return (byte[])m_encryptedPduData.Clone(); } }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_encryptedPduData">暗号化されたScopedPduData。</param>
        public EncryptedPdu(byte[] i_encryptedPduData)
        {
            // A null array is rejected before any field is set, so m_encryptedPduData is never
            // null afterwards.
            if (i_encryptedPduData == null)
            {
                throw new ArgumentNullException();
            }

            m_encryptedPduData = (byte[])i_encryptedPduData.Clone();
        }

        /// <summary>
        /// TLVに変換して返却する。
        /// </summary>
        /// <returns>変換したTLV。</returns>
        public ITlvComponent ToTlv()
        {
            // The bytes are wrapped as-is in an OctetString and are not inspected or parsed here.
            return new OctetString(m_encryptedPduData);
        }

        /// <summary>
        /// バイト数を返却する。
        /// </summary>
        /// <returns>バイト数。</returns>
        public int GetLentghInByteArray()
        {
            // The length is measured by serializing the whole TLV, so it counts the tag and length
            // header bytes as well as the encrypted payload.
            return ToTlv().ToByteArray().Length;
        }

        /// <summary>
        /// クローンを生成する。
        /// </summary>
        /// <returns>クローン。</returns>
        public object Clone()
        {
            // Cloning goes through the constructor, which copies the array again, so the clone
            // shares no buffer with this instance.
            return new EncryptedPdu(m_encryptedPduData);
        }
    }
}
