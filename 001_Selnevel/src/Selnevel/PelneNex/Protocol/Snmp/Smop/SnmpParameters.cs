namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    /// <summary>
    /// SNMP parameter base class.
    /// </summary>
    public abstract class SnmpParameters
    {
        /// <summary>
        /// Create a SnmpRequester.
        /// </summary>
        public abstract SnmpRequester CreateRequester(SnmpPreferences i_prefs);

        /// <summary>
        /// The number of retries for each SNMP request.
        /// </summary>
        public int Retries { get; set; }

        /// <summary>
        /// The number of time to wait for response for each SNMP request.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SnmpParameters()
        {
            // Defaults for every request: Timeout 3000 and 3 retries.
            Timeout = 3000;
            Retries = 3;
        }
    }

    /// <summary>
    /// Marker base for version-specific preferences; CreateRequester implementations cast it to
    /// their own subclass.
    /// </summary>
    public class SnmpPreferences 
    { 
    }
}
