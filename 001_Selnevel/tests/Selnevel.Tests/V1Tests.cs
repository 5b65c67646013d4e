/*
 * Checks the SNMPv1 client against the snmpd on loopback. SnmpV1 covers get, get-next, walk, set
 * and a broadcast send reached through a subclass. SnmpRequester, built from SnmpV1Parameters,
 * tries each community name in turn and records the one that answered in SnmpV1Preferences. Tests
 * that write to the agent put the initial value back at the end, because the other test classes
 * read the same objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Selnevel.PelneNex.Protocol.Snmp;
using Selnevel.PelneNex.Protocol.Snmp.Message;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Xunit;
using Constants = Selnevel.PelneNex.Protocol.Snmp.Constants;

namespace Selnevel.Tests
{
    public class V1Tests
    {
        /// <summary>
        /// A shared client for the read-only community.
        /// </summary>
        private static readonly SnmpV1 Public = new SnmpV1(Encoding.ASCII, "public");

        [Fact]
        public void GetReadsEachValueType()
        {
            SnmpGetResponse response;
            // Three objects of different types are read in one request, and VarBindList keeps the
            // request order.
            Assert.True(Public.GetRequest(Agent.Address, new List<string> { Agent.SysDescr, Agent.IpAdEntAddr, Agent.Counter }, 2000, 0, out response));

            Assert.Equal(Constants.SnmpErrorStatus.NoError, response.ErrorStatus);
            string text;
            IPAddress ip;
            uint counter;
            Assert.True(response.VarBindList[0].TryParseOctetStringToString(Encoding.ASCII, out text));
            Assert.Equal(Agent.Description, text);
            Assert.True(response.VarBindList[1].TryParseIpAddressToIPAddress(out ip));
            Assert.Equal(IPAddress.Loopback, ip);
            Assert.True(response.VarBindList[2].TryParseCounter32ToUint(out counter));
            Assert.Equal(1234u, counter);
        }

        [Fact]
        public void WrongCommunityGetsNoAnswer()
        {
            SnmpGetResponse response;
            // The agent does not answer an unknown community. The call returns false after the
            // short timeout and leaves the response null.
            Assert.False(new SnmpV1(Encoding.ASCII, "wrong").GetRequest(Agent.Address, new List<string> { Agent.SysDescr }, 300, 1, out response));
            Assert.Null(response);
        }

        [Fact]
        public void GetNextReturnsTheFollowingObject()
        {
            SnmpGetResponse response;
            // GetNext on the object without its instance suffix returns the sysDescr instance
            // ending in .0.
            Assert.True(Public.GetNextRequest(Agent.Address, new List<string> { "1.3.6.1.2.1.1.1" }, 2000, 0, out response));
            Assert.Equal(Agent.SysDescr, response.VarBindList[0].OidString);
        }

        [Theory]
        [InlineData(Agent.Scalars, new[] { Agent.Text, Agent.Number, Agent.Counter, Agent.Gauge })]
        [InlineData(Agent.HostNames, new[] { Agent.HostName })] // the next OID, ...1.12.3.1.3.1, only starts with the same text
        public void WalkCollectsTheSubtree(string i_root, string[] i_expected)
        {
            SnmpGetResponse response;
            // The return value is not checked; only the collected varbinds are.
            Public.Walk(Agent.Address, i_root, 2000, 0, out response);
            Assert.Equal(i_expected, response.VarBindList.Select(v => v.OidString));
        }

        [Fact]
        public void SetWritesTheValue()
        {
            var v1 = new SnmpV1(Encoding.ASCII, "private");
            SnmpGetResponse response;
            // The write uses the private community, and the value is read back through the public
            // one.
            Assert.True(v1.SetRequest_Unicast(Agent.Address, new List<SnmpSetRequest> { new SnmpSetRequest(Agent.Number, SnmpSetRequest.VarBindType.INTEGER, 4711) }, 2000, 0, out response));
            Assert.Equal(Constants.SnmpErrorStatus.NoError, response.ErrorStatus);

            Assert.True(Public.GetRequest(Agent.Address, new List<string> { Agent.Number }, 2000, 0, out response));
            int value;
            Assert.True(response.VarBindList[0].TryParseIntegerToInt(out value));
            Assert.Equal(4711, value);
            // This set restores 42 for the other tests.
            v1.SetRequest_Unicast(Agent.Address, new List<SnmpSetRequest> { new SnmpSetRequest(Agent.Number, SnmpSetRequest.VarBindType.INTEGER, 42) }, 2000, 0, out response);
        }

        [Theory]
        [InlineData(SnmpSetRequest.VarBindType.COUNTER32, 5)]
        [InlineData(SnmpSetRequest.VarBindType.COUNTER64, 5u)]
        [InlineData(SnmpSetRequest.VarBindType.OCTETSTRING, "text")]
        [InlineData(SnmpSetRequest.VarBindType.OBJECTIDENTIFIRE, "1..3")]
        public void SetRequestRefusesValuesOfAnotherType(SnmpSetRequest.VarBindType i_type, object i_value)
        {
            // InlineData boxes 5 as int and 5u as uint, so the type of the value, rather than its
            // number, fails to match COUNTER32 and COUNTER64. A plain string is refused for
            // OCTETSTRING, and "1..3" has an empty arc. Every one of these must throw
            // ArgumentException from the constructor.
            Assert.Throws<ArgumentException>(() => new SnmpSetRequest(Agent.Number, i_type, i_value));
        }

        /// <summary>
        /// Reaches the broadcast send with a callback that AbstractSnmp offers its subclasses.
        /// </summary>
        private class CallbackSnmp : SnmpV1
        {
            public CallbackSnmp() : base(Encoding.ASCII, "public") { }

            public List<KeyValuePair<IPAddress, ISnmpMessage>> Broadcast(IPAddress i_target, ISnmpMessage i_message, Action<IPAddress, ISnmpMessage> i_callback)
            {
                return sendBroadcast(i_target, i_message, 1000, (a, m) => i_callback(a, m));
            }
        }

        [Fact]
        public void BroadcastGetHandsEachReplyToTheCallback()
        {
            // A hand-built v1 GetRequest with request id 7 asks for sysDescr, carrying the usual
            // Null value.
            var message = new SnmpV1Message("public", Encoding.ASCII);
            var pdu = new GetRequest(7);
            pdu.AddVarBind(new Null(new uint[] { 1, 3, 6, 1, 2, 1, 1, 1, 0 }));
            message.RegisterPdu(pdu);
            var replies = new List<KeyValuePair<IPAddress, ISnmpMessage>>();

            // Replies are collected under a lock. Only the loopback agent is expected to answer.
            new CallbackSnmp().Broadcast(Agent.Address, message, (a, m) => { lock (replies) replies.Add(new KeyValuePair<IPAddress, ISnmpMessage>(a, m)); });

            var reply = Assert.Single(replies);
            Assert.Equal(Agent.Address, reply.Key);
            var response = Assert.IsType<GetResponse>(reply.Value.Pdu);
            // The request id 7 must come back in the GetResponse.
            Assert.Equal(7, response.RequestId);
            Assert.Equal(Agent.Description, Encoding.ASCII.GetString((byte[])response.GetVarBindList()[0].ValueObject));
        }

        private static SnmpRequester Requester(params string[] i_communities)
        {
            var parameters = new SnmpV1Parameters { Timeout = 500, Retries = 0 };
            parameters.AddCommunityNames(i_communities);
            return parameters.CreateRequester(new SnmpV1Preferences());
        }

        [Fact]
        public void RequesterTriesCommunitiesUntilOneAnswers()
        {
            var preferences = new SnmpV1Preferences();
            var parameters = new SnmpV1Parameters { Timeout = 500, Retries = 0 };
            // The communities are tried in order: "wrong" gets no answer and times out, then
            // "public" answers.
            parameters.AddCommunityNames("wrong", "public");
            var varBinds = parameters.CreateRequester(preferences).Get(Agent.Address, new[] { Agent.SysDescr, Agent.Gauge });

            Assert.Equal(Agent.Description, Encoding.ASCII.GetString((byte[])varBinds[0].ValueObject));
            Assert.Equal(5678u, varBinds[1].ValueObject);
            // The preferences object records the community that answered.
            Assert.Equal("public", preferences.CommunityName);
        }

        [Fact]
        public void RequesterWithoutAnyAnsweringCommunityTimesOut()
        {
            // When no community answers, Get throws TimeoutException instead of returning an empty
            // result.
            Assert.Throws<TimeoutException>(() => Requester("wrong").Get(Agent.Address, new[] { Agent.SysDescr }));
        }

        [Fact]
        public async Task RequesterGetNextAndWalkAsync()
        {
            var requester = Requester("public");
            // GetNext on the subtree root gives its first object, Text.
            var next = requester.GetNext(Agent.Address, new[] { Agent.Scalars });
            Assert.Equal(Agent.Text, string.Join(".", next[0].Oid));

            var rows = await requester.WalkAsync(Agent.Address, new[] { Agent.Scalars });
            // Each row is one object of the subtree, and r[0] is its varbind.
            Assert.Equal(new[] { Agent.Text, Agent.Number, Agent.Counter, Agent.Gauge }, rows.Select(r => string.Join(".", r[0].Oid)));
        }

        [Fact]
        public void RequesterSetWritesTheValue()
        {
            var response = new SmopResponse();
            // The type is given as the BER tag in text, where "4" is OCTET STRING.
            var set = Requester("private").Set(Agent.Address, new[] { Agent.Text }, new[] { "4" }, new[] { Encoding.ASCII.GetBytes("by-requester") }, ref response);
            Assert.Equal(SmopResponse.ErrorStatus.NoError, response.Status);
            Assert.Equal("by-requester", Encoding.ASCII.GetString((byte[])Requester("public").Get(Agent.Address, new[] { Agent.Text })[0].ValueObject));
            // This set restores the text to "initial" for the other tests.
            Requester("private").Set(Agent.Address, new[] { Agent.Text }, new[] { "4" }, new[] { Encoding.ASCII.GetBytes("initial") }, ref response);
        }
    }
}
