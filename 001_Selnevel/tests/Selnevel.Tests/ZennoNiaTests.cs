using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Xunit;

namespace Selnevel.Tests
{
    public class ZennoNiaTests
    {
        /// <summary>
        /// Both secrets use Agent.Password, so the agent's user must share one password for
        /// authentication and privacy.
        /// </summary>
        private static ZennoNia.Snmp.SnmpResult Read(string i_address, string i_oid)
        {
            var config = new ZennoNia.SnmpConfig
            {
                User = "usersha256",
                AuthenticationAlgo = SnmpV3Parameters.AuthenticationHashAlgorithm.SHA256,
                AuthenticationSecretPW = Agent.Password,
                PrivacyAlgo = SnmpV3Parameters.PrivacyAlgorithm.AES128,
                PrivacySecretPW = Agent.Password,
            };
            return new ZennoNia.Snmp().getSnmpV3(i_address, i_oid, config);
        }

        [Theory]
        [InlineData(Agent.SysDescr, Agent.Description)]
        [InlineData(Agent.IpAdEntAddr, "127.0.0.1")]
        [InlineData(Agent.Number, "42")]
        [InlineData(Agent.Counter, "1234")]
        [InlineData(Agent.Gauge, "5678")]
        public void GetSnmpV3ReadsEachType(string i_oid, string i_expected)
        {
            var result = Read("127.0.0.1", i_oid);
            // Passing result.value as the message shows the error text when the read fails.
            Assert.True(result.success, result.value);
            Assert.Equal(i_expected, result.value);
        }

        [Fact]
        public void GetSnmpV3ShowsTimeTicksAsTimeSpan()
        {
            var result = Read("127.0.0.1", Agent.SysUpTime);
            Assert.True(result.success, result.value);
            // Only the shape is checked, because the uptime changes between runs.
            Assert.Matches(@"^\d\d:\d\d:\d\d$", result.value);
        }

        [Fact]
        public void GetSnmpV3ReportsFailedDiscovery()
        {
            var result = Read("127.0.0.2", Agent.SysDescr);
            Assert.False(result.success);
            Assert.Equal("127.0.0.2: SNMPv3 Discovery failed. Unable to continue...", result.value);
        }
    }
}
