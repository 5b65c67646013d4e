/*
 * Builds an SNMPv1 message from a community string and a PDU and encodes it as a TLV sequence of
 * version, community and PDU. The community bytes are copied on the way in and on the way out, so
 * later changes to the caller's array do not reach the message. RegisterPdu must run before
 * AddVarBind, ToTlv, GetLentghInByteArray or ToByteArray, because the Pdu getter throws until a
 * PDU is set. Size limits are checked by encoding the whole message again, against the 484-byte
 * ceiling.
 */
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using System;
using System.Text;

namespace Selnevel.PelneNex.Protocol.Snmp.Message
{
    public class SnmpV1Message : ISnmpMessage, ITlvConvertable
    {
        public const int MAX_BINARY_LENGTH = 484;
        /// <summary>
        /// A constant, so every instance reports version 0 and encodes 0 as the first TLV element.
        /// </summary>
        private const int m_snmpVersion = (int)Constants.SnmpVersion.V1;
        private byte[] m_community;
        private AbstractPdus m_pdu;

        public int SnmpVersion => m_snmpVersion;

        public AbstractPdus Pdu
        {
            get
            {
                if (this.m_pdu == null)
                {
                    throw new InvalidOperationException();
                }
                return m_pdu;
            }
        }

        public SnmpV1Message(byte[] i_community)
        {
            if (i_community == null)
            {
                throw new ArgumentNullException();
            }
            // Copied so that later edits to the caller's array cannot change the encoded
            // community.
            this.m_community = (byte[])i_community.Clone();
        }

        public SnmpV1Message(string i_community, Encoding i_encoding)
            : this(i_encoding.GetBytes(i_community))
        { }

        public void RegisterPdu(AbstractPdus i_pdu)
        {
            if (i_pdu == null)
            {
                throw new ArgumentNullException();
            }
            // The message keeps the clone that Clone returns, so var-binds added here go to that
            // object and not to the argument.
            this.m_pdu = (AbstractPdus)i_pdu.Clone();
        }

        public byte[] GetCommunityName()
        {
            return (byte[])this.m_community.Clone();
        }
        public string GetCommunityName(Encoding i_encoding)
        {
            if (i_encoding == null)
            {
                throw new ArgumentNullException();
            }

            return i_encoding.GetString(this.m_community);
        }

        public bool AddVarBind(AbstractVarBind i_varBind, out int o_resultByteLength)
        {
            if (i_varBind == null)
            {
                throw new ArgumentNullException();
            }

            // The sum of the current encoded length and the var-bind's own length must be strictly
            // below 484, so a total of exactly 484 is refused here even though ToByteArray accepts
            // 484. The call also throws InvalidOperationException if no PDU is registered yet.
            if (this.GetLentghInByteArray() + i_varBind.GetLentghInByteArray() < MAX_BINARY_LENGTH)
            {
                this.Pdu.AddVarBind(i_varBind);
                // On success this reports the length after the add. On refusal the PDU is not
                // changed and the current length is reported instead.
                o_resultByteLength = this.GetLentghInByteArray();
                return true;
            }

            o_resultByteLength = this.GetLentghInByteArray();
            return false;
        }

        public ITlvComponent ToTlv()
        {
            Sequence sq = new Sequence();
            Tlv.Integer version = new Tlv.Integer(m_snmpVersion);
            Tlv.OctetString community = new Tlv.OctetString(m_community);

            ITlvComponent pdu = this.Pdu.ToTlv();

            sq.Add(version);
            sq.Add(community);
            sq.Add(pdu);

            return sq;

        }

        /// <summary>
        /// Builds the full TLV tree on every call, so the cost grows with the number of var-binds.
        /// </summary>
        public int GetLentghInByteArray()
        {
            return this.ToTlv().GetLentghInByteArray();
        }

        public byte[] ToByteArray()
        {
            // Messages longer than 484 bytes are refused rather than sent.
            if (SnmpV1Message.MAX_BINARY_LENGTH < this.GetLentghInByteArray())
            {
                throw new InvalidOperationException();
            }

            return this.ToTlv().ToByteArray();

        }
    }
}
