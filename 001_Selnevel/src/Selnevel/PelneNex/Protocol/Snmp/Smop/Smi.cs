namespace Selnevel.PelneNex.Protocol.Snmp.Smop {
    /// <summary>
    /// SMI value types, numbered as the tags of Tlv.Constants.TagId so that they compare with
    /// GetDataType(). Unsigned32 is sent as Gauge32 (0x42); its own number is the old
    /// UInteger32 tag [APPLICATION 7].
    /// </summary>
    public class Smi {
        public enum Type {
            TYPE_INTEGER = (int)Tlv.Constants.TagId.INTEGER,
            TYPE_OCTETSTRING = (int)Tlv.Constants.TagId.OCTETSTRING,
            TYPE_NULL = (int)Tlv.Constants.TagId.NULL,
            TYPE_OBJECTIDENTIFIER = (int)Tlv.Constants.TagId.OBJECTIDENTIFIRE,
            TYPE_IPADDRESS = (int)Tlv.Constants.TagId.IPADDRESS,
            TYPE_COUNTER32 = (int)Tlv.Constants.TagId.COUNTER32,
            TYPE_GAUGE32 = (int)Tlv.Constants.TagId.GAUGE32,
            TYPE_TIMETICKS = (int)Tlv.Constants.TagId.TIMETICKS,
            TYPE_OPAQUE = (int)Tlv.Constants.TagId.OPAQUE,
            TYPE_COUNTER64 = (int)Tlv.Constants.TagId.COUNTER64,
            TYPE_UNSIGNED32 = 0x47,
            TYPE_NOSUCHINSTANCE = (int)Tlv.Constants.TagId.NOSUCHINSTANCE,
            TYPE_ENDOFMIBVIEW = (int)Tlv.Constants.TagId.ENDOFMIBVIEW,
        }
    }
}
