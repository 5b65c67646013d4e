/*
 * Checks trap reception and decoding. ReceiveTrap starts a Receiver on a free loopback port, runs
 * the net-snmp snmptrap tool against it and returns the single datagram that arrives. A v1 trap is
 * decoded through SnmpMessageFactory. A v2c trap is refused by that factory, so its PDU is taken
 * out through TlvFactory and decoded with PdusFactory. The varbinds are read through ResponseOid
 * and SnmpVarBind.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using Selnevel.PelneNex.Protocol.Snmp;
using Selnevel.PelneNex.Protocol.Snmp.Communication;
using Selnevel.PelneNex.Protocol.Snmp.Message.Factory;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Factory;
using Xunit;

namespace Selnevel.Tests
{
    public class TrapTests
    {
        /// <summary>
        /// Starts a Receiver on a free loopback port, lets snmptrap send one trap to it and
        /// returns the datagram received.
        /// </summary>
        private static byte[] ReceiveTrap(string i_snmptrapArguments)
        {
            var received = new List<byte[]>();
            using (var signal = new ManualResetEventSlim())
            {
                // Port 0 lets the system pick a free port, which is then read back from SourcePort
                // to build the snmptrap target.
                var receiver = new Receiver(0);
                receiver.StartReceiveMessage((address, data) => { received.Add(data); signal.Set(); });
                // -M /dev/null loads no MIB files, so all OIDs in the arguments are numeric. HOST
                // is replaced by the receiver's address and port.
                var snmptrap = Process.Start(new ProcessStartInfo("snmptrap", "-Ln -M /dev/null " + i_snmptrapArguments.Replace("HOST", "127.0.0.1:" + receiver.SourcePort)) { UseShellExecute = false });
                snmptrap.WaitForExit(10000);
                // Fails the test if no datagram arrives within 5 seconds of snmptrap finishing.
                Assert.True(signal.Wait(5000), "no trap arrived");
                receiver.Stop();
            }
            // Single requires that exactly one datagram arrived.
            return received.Single();
        }

        [Fact]
        public void StopRightAfterStartEndsTheReceiver()
        {
            var receiver = new Receiver(0);
            var receiving = receiver.StartReceiveMessage((address, data) => { });
            receiver.Stop();
            // The task returned by StartReceiveMessage must finish within 5 seconds of Stop, even
            // when Stop follows Start immediately.
            Assert.True(receiving.Wait(5000));
        }

        [Fact]
        public void V1TrapIsDecoded()
        {
            // The arguments after HOST are the enterprise, the agent address, generic trap 6,
            // specific trap 17, uptime 4242, and then two varbinds: a string and a counter.
            var data = ReceiveTrap("-v 1 -c public HOST 1.3.6.1.4.1.99999 127.0.0.1 6 17 4242 1.3.6.1.4.1.99999.1.1.0 s hello 1.3.6.1.4.1.99999.1.3.0 c 77");

            var message = new SnmpMessageFactory().Create(data);

            var trap = Assert.IsType<Trap>(message.Pdu);
            Assert.Equal(new uint[] { 1, 3, 6, 1, 4, 1, 99999 }, trap.Enterprise);
            Assert.Equal(new byte[] { 127, 0, 0, 1 }, trap.AgentAddr);
            Assert.Equal(17, trap.SpecificTrap);
            Assert.Equal(4242u, trap.TimeStamp);
            var varBinds = trap.GetVarBindList();
            Assert.Equal("hello", new ResponseOid("text", varBinds[0]).GetValueAsString());
            uint counter;
            // The second varbind is the counter 77, read through SnmpVarBind's Counter32 parser.
            Assert.True(new SnmpVarBind(varBinds[1]).TryParseCounter32ToUint(out counter));
            Assert.Equal(77u, counter);
        }

        [Fact]
        public void V2cTrapIsRefusedByMessageFactoryButItsPduDecodes()
        {
            // For v2c, 555 is the uptime and the OID after it is the trap OID. They are followed
            // by one integer varbind, -99.
            var data = ReceiveTrap("-v 2c -c public HOST 555 1.3.6.1.4.1.99999.0.1 1.3.6.1.4.1.99999.1.2.0 i -99");

            // The message factories know versions 1 (0) and 3 only; v2c is version 1.
            Assert.Throws<NotSupportedException>(() => new SnmpMessageFactory().Create(data));

            // The message's children are version, community and PDU, so index 2 is the PDU.
            var pdu = new TlvFactory().Create(data).GetChildrenList()[2];
            var trap = Assert.IsType<SNMPv2Trap>(new PdusFactory().Create(pdu));
            var varBinds = trap.GetVarBindList();
            // The first varbind carries the uptime 555 as uint. The second is the trap OID, which
            // is why the integer varbind is at index 2.
            Assert.Equal(555u, varBinds[0].ValueObject);
            var value = new ResponseOid("number", varBinds[2]);
            Assert.Equal((int)Smi.Type.TYPE_INTEGER, value.Type);
            Assert.Equal(-99, value.GetValue());
        }
    }
}
