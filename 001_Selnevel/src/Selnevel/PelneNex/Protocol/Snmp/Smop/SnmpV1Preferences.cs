namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    /// <summary>
    /// SNMP V1 preferences.
    /// </summary>
    public class SnmpV1Preferences : SnmpPreferences
    {
        /// <summary>
        /// Community name
        /// </summary>
        public string CommunityName { get; set; }
    }
}
