namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// An object that can be written out as a TLV tree.
    /// </summary>
    public interface ITlvConvertable
    {
        ITlvComponent ToTlv();
    }
}
