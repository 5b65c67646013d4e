/*
 * Holds the address and object identifiers of the snmpd used by the Selnevel tests, together with
 * the values that snmpd.conf gives them.
 */
using System.Net;

namespace Selnevel.Tests
{
    /// <summary>
    /// The snmpd that tests/snmpd/with-snmpd.sh starts on 127.0.0.1:161, and its values.
    /// </summary>
    internal static class Agent
    {
        public static readonly IPAddress Address = IPAddress.Loopback;
        public const string Password = "authpass123";
        public const string SysDescr = "1.3.6.1.2.1.1.1.0";
        public const string SysUpTime = "1.3.6.1.2.1.1.3.0";
        /// <summary>
        /// The instance part of ipAdEntAddr is the address itself, 127.0.0.1.
        /// </summary>
        public const string IpAdEntAddr = "1.3.6.1.2.1.4.20.1.1.127.0.0.1";
        /// <summary>
        /// Scalars is the subtree holding Text, Number, Counter and Gauge, so a walk of it yields
        /// exactly these four objects.
        /// </summary>
        public const string Scalars = "1.3.6.1.4.1.99999.1";
        public const string Text = "1.3.6.1.4.1.99999.1.1.0";
        public const string Number = "1.3.6.1.4.1.99999.1.2.0";
        public const string Counter = "1.3.6.1.4.1.99999.1.3.0";
        public const string Gauge = "1.3.6.1.4.1.99999.1.4.0";
        public const string HostNames = "1.3.6.1.4.1.1602.1.3.3.1.1";
        public const string HostName = "1.3.6.1.4.1.1602.1.3.3.1.1.2.1.1.127.0.0.1";
        public const string Description = "NorsaFen test device";
    }
}
