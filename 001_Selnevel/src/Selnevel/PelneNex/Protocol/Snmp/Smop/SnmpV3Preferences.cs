/*
 * Holds the SNMPv3 engine ID that the requester discovers and reuses on later calls.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    public class SnmpV3Preferences : SnmpPreferences
    {
        public byte[] EngineID { get; set; }

        public SnmpV3Preferences()
        {

        }
    }
}
