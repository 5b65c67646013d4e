/*
 * Checks SNMPfunctions' v1 and v3 read and write helpers against the snmpd on 127.0.0.1. The
 * helpers report failures as strings: "error" when no answer arrives or the object is missing, and
 * "auth-error" for a wrong v3 password. Writes are checked by reading the value back through
 * V1read.
 */
using Xunit;

namespace NorsaFen.Tests
{
    /// <summary>SNMPfunctions against snmpd on 127.0.0.1 (see tests/snmpd/snmpd.conf).</summary>
    public class SnmpFunctionsTests
    {
        private const string Agent = "127.0.0.1";
        private const string TextOid = "1.3.6.1.4.1.99999.2.1.0";
        private const string NumberOid = "1.3.6.1.4.1.99999.2.2.0";
        private readonly SNMPfunctions snmp = new SNMPfunctions();

        [Fact]
        public void V1WriteSetsTheValue()
        {
            // V1write returns the value it wrote. The read through the public community confirms
            // that the agent stored it.
            Assert.Equal("written by v1", snmp.V1write("written by v1", Agent, "private", TextOid));
            Assert.Equal("written by v1", snmp.V1read(Agent, "public", TextOid));
        }

        [Theory]
        [InlineData("authpass123", "1.3.6.1.2.1.1.1.0", "NorsaFen test device")]
        [InlineData("wrongpass123", "1.3.6.1.2.1.1.1.0", "auth-error")]
        [InlineData("authpass123", "1.3.6.1.2.1.1.1.1", "error")] // no such instance
        public void V3ReadGivesTheValueOrTheFailure(string password, string oid, string expected)
        {
            // Each case reads with the SHA-1 user. A wrong password and a missing instance give
            // different failure strings.
            Assert.Equal(expected, snmp.V3Read(Agent, "usersha1", password, oid));
        }

        [Fact]
        public void V3WriteSetsTheValueYetReturnsFalse()
        {
            // V3Write returns false here even though the write takes effect, as the v1 read-back
            // of 7 shows.
            Assert.False(snmp.V3Write("7", Agent, "usersha1", "authpass123", NumberOid));
            Assert.Equal("7", snmp.V1read(Agent, "public", NumberOid));
        }

        [Theory]
        [InlineData("V1read")]
        [InlineData("V1write")]
        [InlineData("V3Read")]
        public void NoAnswerGivesError(string call)
        {
            const string nobody = "127.0.0.3";
            string result = call == "V1read" ? snmp.V1read(nobody, "public", TextOid)
                : call == "V1write" ? snmp.V1write("x", nobody, "private", TextOid)
                : snmp.V3Read(nobody, "usersha1", "authpass123", TextOid);
            Assert.Equal("error", result);
        }
    }
}
