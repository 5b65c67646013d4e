using System;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security
{
    /// <summary>
    /// The ScopedPduData of a v3 message: a plain ScopedPdu or an encrypted one.
    /// </summary>
    public interface IScopedPduData : ITlvConvertable, ICloneable
    {
    }
}
