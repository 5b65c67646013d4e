/*
 * Checks the BER encoding layer in both directions. TlvBitConverter turns numbers and lengths into
 * content bytes, TlvFactory parses bytes back into TLV objects, and SnmpMessageFactory parses
 * whole SNMP messages. Most tests encode a value, compare it with hand-written hex, parse it back
 * and re-encode it to the same bytes. Malformed or oversized input is expected to throw
 * InvalidDataException or OverflowException rather than return a partial result.
 */
using System;
using System.IO;
using System.Linq;
using Selnevel.PelneNex.Protocol.Snmp.Message;
using Selnevel.PelneNex.Protocol.Snmp.Message.Factory;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Factory;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Utility;
using Xunit;
using VarBind = Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;

namespace Selnevel.Tests
{
    public class BerTests
    {
        private static readonly TlvBitConverter Converter = new TlvBitConverter();

        /// <summary>
        /// Parses space-separated two-digit hex, such as "81 80", into bytes.
        /// </summary>
        private static byte[] Hex(string i_hex)
        {
            return i_hex.Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray();
        }

        [Theory]
        [InlineData(0, "00")]
        [InlineData(127, "7F")]
        [InlineData(128, "00 80")]
        [InlineData(-128, "80")]
        [InlineData(-129, "FF 7F")]
        [InlineData(int.MaxValue, "7F FF FF FF")]
        [InlineData(int.MinValue, "80 00 00 00")]
        public void SignedValuesUseMinimalTwosComplement(int i_value, string i_hex)
        {
            // The shortest two's complement is used. For example, 128 needs a leading 00, since 80
            // alone would read as -128, and -129 becomes FF 7F.
            Assert.Equal(Hex(i_hex), Converter.GetBytes(i_value));
            Assert.Equal(i_value, Converter.ToInt32(Hex(i_hex), 0, (uint)Hex(i_hex).Length));
        }

        [Theory]
        [InlineData(200UL, "00 C8")]
        [InlineData(0xFFFFFFFFUL, "00 FF FF FF FF")]
        [InlineData(ulong.MaxValue, "00 FF FF FF FF FF FF FF FF")]
        public void UnsignedValuesWithTopBitGetLeadingZero(ulong i_value, string i_hex)
        {
            // Unsigned values whose top bit is set get a leading 00 so they do not read as
            // negative. For example, 200 becomes 00 C8, and ulong.MaxValue takes nine bytes.
            Assert.Equal(Hex(i_hex), Converter.GetBytes(i_value));
            Assert.Equal(i_value, Converter.ToUInt64(Hex(i_hex), 0, (uint)Hex(i_hex).Length));
            // The uint overloads are checked only for values that fit in 32 bits.
            if (i_value <= uint.MaxValue)
            {
                Assert.Equal(Hex(i_hex), Converter.GetBytes((uint)i_value));
                Assert.Equal((uint)i_value, Converter.ToUInt32(Hex(i_hex), 0, (uint)Hex(i_hex).Length));
            }
        }

        [Theory]
        [InlineData(127u, "7F")]
        [InlineData(128u, "81 80")]
        [InlineData(300u, "82 01 2C")]
        public void LengthsUseShortFormUpTo127(uint i_length, string i_hex)
        {
            // Lengths up to 127 take one byte. Above that, a first byte of 0x80 plus n says that n
            // length bytes follow. Example: 300 is 0x012C, so it becomes 82 01 2C.
            Assert.Equal(Hex(i_hex), Converter.GetBytesFromLength(i_length));
            uint fieldBytes;
            // A tag byte 04 is put in front so that LengthToUInt32 reads from offset 1. fieldBytes
            // must equal the number of length bytes.
            var field = new byte[] { 0x04 }.Concat(Hex(i_hex)).ToArray();
            Assert.Equal(i_length, new TlvFactory().LengthToUInt32(field, 1, out fieldBytes));
            Assert.Equal((uint)Hex(i_hex).Length, fieldBytes);
        }

        [Fact]
        public void OidWithFirstArcTwoPacksBothArcsInOneSubidentifier()
        {
            var arcs = new uint[] { 2, 999, 3 };
            // The first two arcs share one subidentifier, 40 × 2 + 999 = 1079. In base 128 that is
            // 8 × 128 + 55, so it is written 88 37, where the high bit of 88 marks that more bytes
            // follow.
            Assert.Equal(Hex("06 03 88 37 03"), new ObjectIdentifier(arcs).ToByteArray());
            Assert.Equal(arcs, ((ObjectIdentifier)new TlvFactory().Create(Hex("06 03 88 37 03"))).ValueArray);
        }

        [Fact]
        public void LongOctetStringInsideSequenceRoundTrips()
        {
            var value = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            var sequence = new Sequence();
            sequence.Add(new Integer(-5));
            sequence.Add(new OctetString(value));
            sequence.Add(new Counter64(ulong.MaxValue));
            var bytes = sequence.ToByteArray();

            // The Integer -5 fits in the single byte FB. The 300-byte string has length 01 2C. The
            // sequence length 0x13E = 318 is 3 bytes for the Integer, plus 304 for the
            // OctetString, plus 11 for the 9-byte Counter64 value with its tag and length.
            Assert.Equal(Hex("30 82 01 3E 02 01 FB 04 82 01 2C"), bytes.Take(11).ToArray());
            var parsed = new TlvFactory().Create(bytes);
            var children = parsed.GetChildrenList();
            Assert.IsType<Sequence>(parsed);
            Assert.Equal(-5, ((Integer)children[0]).Value);
            Assert.Equal(value, ((OctetString)children[1]).ValueArray);
            Assert.Equal(ulong.MaxValue, ((Counter64)children[2]).Value);
            // Re-encoding the parsed tree must give the original bytes exactly.
            Assert.Equal(bytes, parsed.ToByteArray());
        }

        [Fact]
        public void UnknownTagBecomesNotSupported()
        {
            // Tag 0x47 is not a known type, yet it is parsed as NotSupported with its three
            // content bytes kept.
            var parsed = new TlvFactory().Create(Hex("30 05 47 03 01 02 03"));
            var child = Assert.IsType<NotSupported>(parsed.GetChildrenList()[0]);
            Assert.Equal(Hex("01 02 03"), child.ValueArray);
        }

        [Theory]
        [InlineData("04 05 61 62")]     // value shorter than its length
        [InlineData("30 03 02 05 01")]  // child runs past its parent
        [InlineData("04 80 00 00")]     // indefinite length
        [InlineData("04")]              // no length at all
        public void MalformedInputIsRejected(string i_hex)
        {
            // Each case must fail as a whole with InvalidDataException, never as a truncated
            // object.
            Assert.Throws<InvalidDataException>(() => new TlvFactory().Create(Hex(i_hex)));
        }

        [Theory]
        [InlineData("02 05 01 00 00 00 00")]
        [InlineData("41 05 01 00 00 00 00")]
        public void NumbersTooWideForTheirTypeOverflow(string i_hex)
        {
            // Both cases carry the five content bytes 01 00 00 00 00, which is 2^32. That is too
            // wide for a signed 32-bit Integer (tag 02) and for a Counter32 (tag 41).
            Assert.Throws<OverflowException>(() => new TlvFactory().Create(Hex(i_hex)));
        }

        [Fact]
        public void V1MessageRoundTripsThroughMessageFactory()
        {
            // The community is given as raw bytes.
            var message = new SnmpV1Message(new byte[] { 0x70, 0x75, 0x62 });
            var pdu = new GetRequest(0x12345);
            // 0x80000000 sets the top bit, so the Gauge32 must be encoded with a leading zero and
            // must read back unsigned.
            pdu.AddVarBind(new VarBind.Gauge32(new uint[] { 1, 3, 6, 1, 4, 1, 840, 2 }, 0x80000000));
            message.RegisterPdu(pdu);
            var bytes = message.ToByteArray();

            ISnmpMessage parsed = new SnmpMessageFactory().Create(bytes);

            var request = Assert.IsType<GetRequest>(parsed.Pdu);
            Assert.Equal(0x12345, request.RequestId);
            var varBind = Assert.IsType<VarBind.Gauge32>(request.GetVarBindList()[0]);
            Assert.Equal(new uint[] { 1, 3, 6, 1, 4, 1, 840, 2 }, varBind.Oid);
            Assert.Equal(0x80000000u, varBind.ValueObject);
            // SnmpMessageFactory must give back the PDU type, request id, OID and value, and
            // re-encode to identical bytes.
            Assert.Equal(bytes, parsed.ToByteArray());
        }
    }
}
