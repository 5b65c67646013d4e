/*
 * xUnit tests of the NTP packet types. The first builds a server reply from a client request and
 * checks four things: the version is kept, the mode switches to server, the client's transmit time
 * becomes the originate time, and the current time is stamped. The second decodes a known transmit
 * timestamp into a UTC DateTime.
 */
using System;
using System.Globalization;
using System.Linq;
using NorsaFen.NtpBase;
using Xunit;

namespace NorsaFen.Tests
{
    public class NtpPacketTests
    {
        [Fact]
        public void ServerReplyAnswersTheClientRequest()
        {
            byte[] request = new byte[48];
            request[0] = 0x23; // LI 0, version 4, mode 3 (client)
            // Bytes 40 to 47 get the distinct values 40 to 47, so the originate copy is checked
            // byte for byte.
            for (int i = 40; i < 48; i++) request[i] = (byte)i;

            var reply = new NtpServerPacket(request);

            Assert.Equal(48, reply.Bytes.Length);
            Assert.Equal(0x24, reply.Bytes[0]); // LI 0, version 4, mode 4 (server)
            Assert.NotEqual(0, reply.Bytes[1]); // stratum 0 would be a kiss-o'-death
            Assert.Equal(request.Skip(40), reply.Bytes.Skip(24).Take(8)); // originate = client's transmit
            Assert.Equal(reply.Bytes.Skip(32).Take(8), reply.Bytes.Skip(40).Take(8)); // receive = transmit
            Assert.InRange((DateTime.UtcNow - reply.UTCTime).TotalSeconds, 0, 1);
            // Writing truncates to units of 2^-32 s and reading truncates to ticks, so the value
            // read back can be one tick below UTCTime.
            Assert.InRange((reply.UTCTime - reply.TransmitTimestamp).Ticks, 0, 1);
        }

        [Theory]
        [InlineData("E93D2FF0", "40000000", "2024-01-01T12:34:56.2500000")]
        public void TransmitTimestampIsReadAsUtc(string seconds, string fraction, string expected)
        {
            byte[] bytes = new byte[48];
            for (int i = 0; i < 8; i++)
                bytes[40 + i] = Convert.ToByte((seconds + fraction).Substring(i * 2, 2), 16);

            DateTime time = new NtpClientPacket(bytes).TransmitTimestamp;

            Assert.Equal(DateTime.Parse(expected, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal), time);
            Assert.Equal(DateTimeKind.Utc, time.Kind);
        }
    }
}
