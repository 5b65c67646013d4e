/*
 * Checks the SNMPv3 USM client against users of the snmpd on loopback, with authentication and
 * privacy. Every request first needs Synchronize, which discovers the engine ID and then fetches
 * the engine boots and time. Requests carry the resulting parameters. The _CheckReportOID calls
 * turn a USM report from the agent into an ErrorStatus instead of failing. SnmpRequester built
 * from SnmpV3Parameters is covered too, and it throws TimeoutException on a wrong password. Writes
 * put the agent's initial values back at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selnevel.PelneNex.Protocol.Snmp;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Xunit;
using Constants = Selnevel.PelneNex.Protocol.Snmp.Constants;

namespace Selnevel.Tests
{
    public class V3Tests
    {
        /// <summary>
        /// The same password serves for both authentication and privacy, and the message flags ask
        /// for auth, privacy and reports.
        /// </summary>
        private static SnmpV3Usm Usm(string i_user, Constants.AuthenticationHashAlgorithm i_hash, Constants.PrivacyAlgorithm i_privacy, string i_password = Agent.Password)
        {
            var password = Encoding.ASCII.GetBytes(i_password);
            return new SnmpV3Usm(Constants.DEFAULT_MSG_MAX_SIZE, Constants.MsgFlags.ReportableAuthPriv, Encoding.ASCII.GetBytes(i_user), i_hash, password, i_privacy, password, new byte[0]);
        }

        private static SnmpV3UsmCommonParameters Synchronize(SnmpV3Usm i_usm)
        {
            SnmpV3UsmCommonParameters discovered, synchronized;
            Assert.True(SnmpV3Usm.EngineIdDiscovery_Unicast(Agent.Address, 2000, 0, out discovered));
            // Discovery yields only the engine ID. The second exchange returns the boots and time
            // that authenticated requests must carry.
            Assert.True(i_usm.Synchronization_SetParam(Agent.Address, discovered.EngineId, 2000, 0, out synchronized));
            return synchronized;
        }

        private static readonly SnmpV3Usm Sha256 = Usm("usersha256", Constants.AuthenticationHashAlgorithm.SHA256, Constants.PrivacyAlgorithm.AES128);

        [Fact]
        public void DiscoveryAndSynchronizationReadTheAgentEngine()
        {
            SnmpV3UsmCommonParameters discovered, synchronized;
            Assert.True(SnmpV3Usm.EngineIdDiscovery_Unicast(Agent.Address, 2000, 0, out discovered));
            // The agent's engine ID has the high bit of its first octet set.
            Assert.Equal(0x80, discovered.EngineId[0]);
            // Discovery reports boots as 0. Only the synchronization exchange returns the agent's
            // real count, which is at least 1.
            Assert.Equal(0, discovered.EngineBoots);

            Assert.True(SnmpV3Usm.Synchronization(Agent.Address, discovered.EngineId, 2000, 0, out synchronized));
            Assert.Equal(discovered.EngineId, synchronized.EngineId);
            Assert.True(synchronized.EngineBoots >= 1);
        }

        [Theory]
        [InlineData("usersha1", Constants.AuthenticationHashAlgorithm.SHA1, Constants.PrivacyAlgorithm.AES128)]
        [InlineData("usersha256", Constants.AuthenticationHashAlgorithm.SHA256, Constants.PrivacyAlgorithm.AES128)]
        [InlineData("usersha384", Constants.AuthenticationHashAlgorithm.SHA384, Constants.PrivacyAlgorithm.AES128)]
        [InlineData("usersha512", Constants.AuthenticationHashAlgorithm.SHA512, Constants.PrivacyAlgorithm.AES128)]
        [InlineData("usermd5", Constants.AuthenticationHashAlgorithm.MD5, Constants.PrivacyAlgorithm.DES)]
        public void AuthPrivGetWorksWithEachAlgorithm(string i_user, Constants.AuthenticationHashAlgorithm i_hash, Constants.PrivacyAlgorithm i_privacy)
        {
            var usm = Usm(i_user, i_hash, i_privacy);
            SnmpGetResponse response;
            // Each user gets a fresh synchronization before reading two objects of different
            // types.
            Assert.True(usm.GetRequest_CheckReportOID(Agent.Address, Synchronize(usm), new List<string> { Agent.SysDescr, Agent.Gauge }, 2000, 0, out response));

            Assert.Equal(Constants.SnmpErrorStatus.NoError, response.ErrorStatus);
            string text;
            Assert.True(response.VarBindList[0].TryParseOctetStringToString(Encoding.ASCII, out text));
            Assert.Equal(Agent.Description, text);
            // Value holds the Gauge32 as uint.
            Assert.Equal(5678u, response.VarBindList[1].Value);
        }

        [Theory]
        [InlineData("usersha256", "wrongpass99", true, Constants.SnmpErrorStatus.usmStatsWrongDigests)]
        [InlineData("nosuchuser", Agent.Password, true, Constants.SnmpErrorStatus.usmStatsUnknownUserNames)]
        [InlineData("usersha256", Agent.Password, false, Constants.SnmpErrorStatus.usmStatsNotInTimeWindows)]
        public void ReportOidBecomesTheErrorStatus(string i_user, string i_password, bool i_synchronize, Constants.SnmpErrorStatus i_expected)
        {
            var usm = Usm(i_user, Constants.AuthenticationHashAlgorithm.SHA256, Constants.PrivacyAlgorithm.AES128, i_password);
            var parameters = Synchronize(usm);
            if (!i_synchronize)
            {
                // New parameters built from the engine ID alone carry no boots or time, which is
                // how the not-in-time-window case arises.
                parameters = new SnmpV3UsmCommonParameters(parameters.EngineId);
            }
            SnmpGetResponse response;
            // The call returns true even when the agent replies with a report; the report's OID
            // becomes ErrorStatus.
            Assert.True(usm.GetRequest_CheckReportOID(Agent.Address, parameters, new List<string> { Agent.SysDescr }, 2000, 0, out response));
            Assert.Equal(i_expected, response.ErrorStatus);
        }

        [Fact]
        public void GetNextAndWalk()
        {
            var parameters = Synchronize(Sha256);
            SnmpGetResponse response;
            Assert.True(Sha256.GetNextRequest(Agent.Address, parameters, new List<string> { Agent.Scalars }, 2000, 0, out response));
            Assert.Equal(Agent.Text, response.VarBindList[0].OidString);

            // The walk stops when the next OID leaves HostNames, so it collects only the host-name
            // entry.
            Sha256.Walk(Agent.Address, parameters, Agent.HostNames, 2000, 0, out response);
            Assert.Equal(new[] { Agent.HostName }, response.VarBindList.Select(v => v.OidString));

            // userview sees this subtree alone, so the agent ends the walk with end-of-MIB-view.
            var view = Usm("userview", Constants.AuthenticationHashAlgorithm.SHA256, Constants.PrivacyAlgorithm.AES128);
            // The walk runs on a task with a 10-second limit, so a walk that does not stop at
            // end-of-MIB-view fails the test instead of hanging it.
            var walk = System.Threading.Tasks.Task.Run(() => { view.Walk(Agent.Address, Synchronize(view), Agent.HostNames, 2000, 0, out response); });
            Assert.True(walk.Wait(10000));
            Assert.Equal(new[] { Agent.HostName }, response.VarBindList.Select(v => v.OidString));
        }

        [Fact]
        public void SetWritesTheValue()
        {
            var parameters = Synchronize(Sha256);
            SnmpGetResponse response;
            // The string overload of SnmpSetRequest encodes the text with the given encoding.
            Assert.True(Sha256.SetRequest_Unicast_CheckReportOID(Agent.Address, parameters, new List<SnmpSetRequest> { new SnmpSetRequest(Agent.Text, Encoding.ASCII, "by-v3") }, 2000, 0, out response));
            Assert.Equal(Constants.SnmpErrorStatus.NoError, response.ErrorStatus);

            // The value is read back with the same synchronized parameters.
            Assert.True(Sha256.GetRequest(Agent.Address, parameters, new List<string> { Agent.Text }, 2000, 0, out response));
            Assert.Equal("by-v3", Encoding.ASCII.GetString((byte[])response.VarBindList[0].Value));
            // This set restores "initial" for the other tests.
            Sha256.SetRequest_Unicast(Agent.Address, parameters, new List<SnmpSetRequest> { new SnmpSetRequest(Agent.Text, Encoding.ASCII, "initial") }, 2000, 0, out response);
        }

        private static SnmpRequester Requester(string i_password = Agent.Password)
        {
            // The SHA-1 user with AES128 uses the same password for both keys and an empty context
            // name.
            var parameters = new SnmpV3Parameters { Timeout = 1000, Retries = 0 }
                .WithUserName("usersha1")
                .WithAuthenticationHashAlgorithm(SnmpV3Parameters.AuthenticationHashAlgorithm.SHA1)
                .WithAuthenticalPassword(i_password)
                .WithPrivacyAlgorithm("AES128")
                .WithPrivacyPassword(i_password)
                .WithContextName("");
            return parameters.CreateRequester(new SnmpV3Preferences());
        }

        [Fact]
        public void RequesterGetGetNextWalkAndSet()
        {
            var requester = Requester();
            Assert.Equal(Agent.Description, Encoding.ASCII.GetString((byte[])requester.Get(Agent.Address, new[] { Agent.SysDescr })[0].ValueObject));
            Assert.Equal(Agent.Text, string.Join(".", requester.GetNext(Agent.Address, new[] { Agent.Scalars })[0].Oid));
            // The Scalars subtree has four objects.
            Assert.Equal(4, requester.WalkThrough(Agent.Address, new[] { Agent.Scalars }).Length);

            var response = new SmopResponse();
            // The type "2" is the INTEGER tag. The value bytes come from BitConverter, and the
            // read-back must give the boxed int -7.
            Assert.NotNull(requester.Set(Agent.Address, new[] { Agent.Number }, new[] { "2" }, new[] { BitConverter.GetBytes(-7) }, ref response));
            Assert.Equal(-7, requester.Get(Agent.Address, new[] { Agent.Number })[0].ValueObject);
            // This set restores 42 for the other tests.
            requester.Set(Agent.Address, new[] { Agent.Number }, new[] { "2" }, new[] { BitConverter.GetBytes(42) }, ref response);
        }

        [Fact]
        public void RequesterWithWrongPasswordTimesOut()
        {
            // With a wrong password the requester gets no usable answer and throws
            // TimeoutException.
            Assert.Throws<TimeoutException>(() => Requester("wrongpass99").Get(Agent.Address, new[] { Agent.SysDescr }));
        }
    }
}
