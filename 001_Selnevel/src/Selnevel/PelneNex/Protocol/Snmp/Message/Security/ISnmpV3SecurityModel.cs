using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security
{
    /// <summary>
    /// A v3 security model: turns plain messages into sendable ones and back.
    /// </summary>
    public interface ISnmpV3SecurityModel : ITlvConvertable
    {
        byte[] SecurityParameters { get; }

        SnmpV3CommunicationFormatMessage ConvertFormat(SnmpV3PlainFormatMessage i_v3PlainFormatMessage);

        SnmpV3PlainFormatMessage ConvertFormat(SnmpV3CommunicationFormatMessage i_v3CommunicationFormatMessage);
    }
}
