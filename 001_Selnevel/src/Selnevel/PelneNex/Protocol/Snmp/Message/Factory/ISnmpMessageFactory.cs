namespace Selnevel.PelneNex.Protocol.Snmp.Message.Factory
{
    /// <summary>
    /// Builds an SNMP message from its encoded bytes.
    /// </summary>
    public interface ISnmpMessageFactory
    {
        ISnmpMessage Create(byte[] i_snmpMessageByteArray);
    }
}
