/*
 * Checks the SnmpRequester calls GetOne, SetOne and WalkThrough against the v1 agent, and how
 * SmopResponse collects their named results, status and JSON form. The Requester helper builds a
 * v1 requester with a single community for each call.
 */
using System;
using System.Text;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Xunit;

namespace Selnevel.Tests
{
    public class SmopTests
    {
        private static SnmpRequester Requester(string i_community)
        {
            // Retries = 0 makes a missing answer fail after a single timeout instead of being
            // retried.
            var parameters = new SnmpV1Parameters { Timeout = 1000, Retries = 0 };
            parameters.AddCommunityNames(i_community);
            return parameters.CreateRequester(new SnmpV1Preferences());
        }

        [Fact]
        public void GetOneSetOneAndWalkThroughFillTheResponse()
        {
            var response = new SmopResponse();
            response.Gets.Add(Requester("public").GetOne(Agent.Address, Agent.SysDescr, "descr"));
            response.Gets.Add(Requester("public").GetOne(Agent.Address, Agent.IpAdEntAddr, "ip"));
            // The set result is added to Sets by hand, and the response is also passed by ref to
            // SetOne.
            response.Sets.Add(Requester("private").SetOne(Agent.Address, Agent.Number, "number", (int)Smi.Type.TYPE_INTEGER, BitConverter.GetBytes(43), ref response));
            // The walk result is checked only by its row count.
            var rows = Requester("public").WalkThrough(Agent.Address, new[] { Agent.Scalars });
            // This set restores the agent's number to 42 for the other tests. SetOid("number") is
            // still expected to give 43.
            Requester("private").SetOne(Agent.Address, Agent.Number, "number", (int)Smi.Type.TYPE_INTEGER, BitConverter.GetBytes(42), ref response);

            Assert.Equal(Agent.Description, response.GetOid("descr").GetValue());
            Assert.Equal("127.0.0.1", response.GetOid("ip").GetValueAsString());
            Assert.Equal(43, response.SetOid("number").GetValue());
            Assert.Equal(SmopResponse.ErrorStatus.NoError, response.Status);
            // The Scalars subtree holds four objects, so the walk returns four rows.
            Assert.Equal(4, rows.Length);

            var json = response.ToJson();
            Assert.Contains("\"Name\":\"descr\"", json);
            Assert.Contains("\"Oid\":\"" + Agent.SysDescr + "\"", json);
            // Status 0 in the JSON is the NoError status asserted above.
            Assert.Contains("\"Status\":0", json);
        }

        [Fact]
        public void GetOneOfMissingObjectIsMarkedNoSuchName()
        {
            var result = Requester("public").GetOne(Agent.Address, "1.3.6.1.4.1.99999.9.0", "missing");
            // A missing object does not throw. The result is marked with the NoSuchName type and
            // status.
            Assert.Equal(ResponseOid.TypeOfNoSuchName, result.Type);
            Assert.Equal(SmopResponse.ErrorStatus.NoSuchName, result.Status);
        }

        [Theory]
        [InlineData(Agent.Counter, (int)Smi.Type.TYPE_COUNTER32, 1234u)]
        [InlineData(Agent.Gauge, (int)Smi.Type.TYPE_GAUGE32, 5678u)]
        [InlineData("1.3.6.1.4.1.99999.3.1.0", (int)Smi.Type.TYPE_TIMETICKS, 4242u)]
        public void GetValueFollowsTheType(string i_oid, int i_type, object i_value)
        {
            var result = Requester("public").GetOne(Agent.Address, i_oid, "value");
            Assert.Equal(i_type, result.Type);
            // The expected values are boxed as uint, so Equal also checks that GetValue returns
            // uint for Counter32, Gauge32 and TimeTicks.
            Assert.Equal(i_value, result.GetValue());
        }
    }
}
