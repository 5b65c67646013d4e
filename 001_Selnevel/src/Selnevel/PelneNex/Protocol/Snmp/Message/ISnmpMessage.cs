/*
 * Declares an SNMP message of any version that carries one PDU, accepts variable bindings, and
 * writes itself out either as a TLV tree or as raw bytes.
 */
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message
{
    /// <summary>
    /// An SNMP message of any version.
    /// </summary>
    public interface ISnmpMessage
    {
        int SnmpVersion { get; }

        AbstractPdus Pdu { get; }

        void RegisterPdu(AbstractPdus i_pdu);

        bool AddVarBind(AbstractVarBind i_varBind, out int o_resultByteLength);

        int GetLentghInByteArray();

        ITlvComponent ToTlv();

        byte[] ToByteArray();
    }
}
