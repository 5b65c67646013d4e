/*
 * Runs the NorsaFen service end to end through ServiceRun against snmpd agents on loopback. The
 * tests send NTP requests and then check the reply, the device files written under DevicesDir, the
 * service log and the process output. V1Service is a class fixture, so a single ServiceRun with a
 * one-minute sync interval is shared by every V1ServiceTests test and disposed after the last one.
 * The Collection attribute puts all the service test classes in one xunit collection, so they run
 * one after another rather than in parallel; this matters because a second holder of UDP 123 makes
 * the service's NTP server fail. V3ServiceTests builds the stored form of the SNMPv3 password in a
 * separate AppDomain before it starts its own run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using NorsaFen.NtpBase;
using Xunit;

namespace NorsaFen.Tests
{
    public class V1Service : IDisposable
    {
        /// <summary>
        /// SyncTimeMinutes=1 is what lets TimeIsSyncedAfterSyncTimeMinutes see a sync within its
        /// 100-second budget. Each setting is handed to ServiceRun as a key=value line.
        /// </summary>
        public readonly ServiceRun Run = new ServiceRun("SyncTimeMinutes=1", "SNMPRetrySeconds=1");

        public void Dispose()
        {
            Run.Dispose();
        }
    }

    /// <summary>The shipped NorsaFen.ini (v1, community public), syncing every minute.</summary>
    [Collection("NorsaFen service")]
    public class V1ServiceTests : IClassFixture<V1Service>
    {
        private readonly ServiceRun run;

        public V1ServiceTests(V1Service service)
        {
            run = service.Run;
        }

        [Fact]
        public void NtpRequestIsAnsweredAndTheDeviceRecorded()
        {
            // The fixture is shared, so an earlier test may already have written this file.
            // Deleting it first means the later File.Exists check proves that this request wrote
            // it.
            string device = Path.Combine(run.DevicesDir, "SN4711.txt");
            File.Delete(device);

            byte[] reply = ServiceRun.AskTime("127.0.0.1");

            // An NTP packet is 48 bytes. The low three bits of the first byte are the mode, and
            // mode 4 marks a server reply.
            Assert.Equal(48, reply.Length);
            Assert.Equal(4, reply[0] & 7);
            // The transmit timestamp must lie within five seconds of the local clock. This shows
            // the reply carries the current time rather than a fixed or zero value.
            Assert.InRange((new NtpClientPacket(reply).TransmitTimestamp - DateTime.UtcNow).TotalSeconds, -5, 5);
            // The device is recorded after the NTP reply, through SNMP reads, so the test polls
            // for up to 30 seconds; the log is passed as the failure message.
            Assert.True(ServiceRun.WaitFor(() => File.Exists(device), 30), run.Log);
            // The expected line joins the agent's sysDescr, its serial and its host name plus
            // domain, separated by semicolons.
            Assert.Equal("NorsaFen test device;SN4711;printer01.example.test", File.ReadAllText(device));
        }

        [Fact]
        public void SerialLeavingNewDevicesIsRefused()
        {
            // A second agent on 127.0.0.2 reports the serial "../escaped".
            string state = Path.Combine(run.Dir, "agent2");
            // snmpd keeps persistent state in SNMP_PERSISTENT_DIR, so a directory of its own keeps
            // this agent's files apart from the main agent's.
            Directory.CreateDirectory(state);
            // The overrides answer the same serial, domain and host-name objects as the main
            // agent, but the serial tries to climb out of the devices directory.
            File.WriteAllLines(Path.Combine(state, "snmpd.conf"), new[]
            {
                "agentaddress udp:127.0.0.2:161",
                "rocommunity public",
                "sysDescr Other device",
                "override 1.3.6.1.4.1.1602.1.2.1.4.0 octet_str \"../escaped\"",
                "override 1.3.6.1.4.1.1602.1.3.3.1.12.3.1.3.1 octet_str \"example.test\"",
                "override 1.3.6.1.4.1.1602.1.3.3.1.1.2.1.1.127.0.0.2 octet_str \"printer02\"",
            });
            // -f keeps snmpd in the foreground so Kill reaches the agent itself, -C skips the
            // default config files, -c loads this file and -Lf logs to a file.
            var start = new ProcessStartInfo("snmpd", $"-f -C -c {state}/snmpd.conf -Lf {state}/snmpd.log") { UseShellExecute = false };
            start.EnvironmentVariables["SNMP_PERSISTENT_DIR"] = state;
            using (Process agent = Process.Start(start))
            {
                try
                {
                    // Polls sysDescr through the v1 helper until the agent answers, so the NTP
                    // request is not sent before snmpd is listening.
                    Assert.True(ServiceRun.WaitFor(() => new SNMPfunctions().V1read("127.0.0.2", "public", "1.3.6.1.2.1.1.1.0") != "error", 20));

                    // The reply is not checked here; only the device handling that the request
                    // triggers matters.
                    ServiceRun.AskTime("127.0.0.2");

                    // The refusal must appear in the log, and no escaped.txt may appear in
                    // run.Dir.
                    Assert.True(ServiceRun.WaitFor(() => run.Log.Contains("Invalid serial number '../escaped' from IP=127.0.0.2"), 30), run.Log);
                    Assert.False(File.Exists(Path.Combine(run.Dir, "escaped.txt")));
                }
                finally
                {
                    agent.Kill();
                }
            }
        }

        [Fact]
        public void TimeIsSyncedAfterSyncTimeMinutes()
        {
            // The budget counts from run.Started, not from now, because the shared fixture may
            // already have been running. Example: a run started 30 seconds ago leaves 70 seconds
            // to wait for the sync that a 1-minute interval should produce.
            double left = 100 - (DateTime.UtcNow - run.Started).TotalSeconds;

            Assert.True(ServiceRun.WaitFor(() => run.Log.Contains("System time updated to:"), left), run.Log);
            Assert.Contains("Syncronizing time with '127.0.0.1'", run.Log);
            // The log line alone is not enough: the process output must also show the
            // SetSystemTime call.
            Assert.Contains("SetSystemTime", run.Output);
        }
    }

    /// <summary>NorsaFen started while another socket holds UDP 123.</summary>
    [Collection("NorsaFen service")]
    public class BusyNtpPortTests
    {
        [Fact]
        public void NtpServerFailureIsLogged()
        {
            using (var holder = new UdpClient())
            {
                // Mono sets ReuseAddress on UDP sockets; without it here NorsaFen's bind fails.
                holder.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                // Binding port 123 on every address before the service starts makes the service's
                // own NTP bind fail.
                holder.Client.Bind(new IPEndPoint(IPAddress.Any, 123));
                // This run uses default settings and is disposed inside the using block, before
                // the holder socket closes.
                using (var run = new ServiceRun())
                {
                    // The failure is expected within 10 seconds of start.
                    Assert.True(ServiceRun.WaitFor(() => run.Log.Contains("Error in NTP server:"), 10), run.Log);
                }
            }
        }
    }

    /// <summary>SNMP v3 onboarding with the SHA-256 user of snmpd.conf.</summary>
    [Collection("NorsaFen service")]
    public class V3ServiceTests
    {
        /// <summary>
        /// SNMPv3Pass as NorsaFen.ini stores it, made by Service1's own RC4 and ToHexDump. Service1
        /// needs an entry assembly, so this runs in a domain that has run NorsaFen.exe.
        /// </summary>
        private static string Hide(string password)
        {
            // The new domain reuses the current setup information, so it resolves the same
            // assemblies.
            AppDomain domain = AppDomain.CreateDomain("NorsaFen", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // ExecuteAssembly must run before DoCallBack, because HideInDomain calls Service1,
                // which needs the entry assembly.
                domain.ExecuteAssembly(typeof(Service1).Assembly.Location);
                // The callback is a static method with no parameters, so the password crosses into
                // the domain through SetData and comes back through GetData.
                domain.SetData("password", password);
                domain.DoCallBack(HideInDomain);
                return (string)domain.GetData("password");
            }
            finally
            {
                // The domain is unloaded in finally, so a failing encode does not leave it loaded.
                AppDomain.Unload(domain);
            }
        }

        private static void HideInDomain()
        {
            const string key = "RC4_KEY_PLACEHOLDER"; // the key as written in Service1
            string password = (string)AppDomain.CurrentDomain.GetData("password");
            // The password is encoded twice: RC4 followed by a hex dump, and then that hex text
            // again through RC4 and a hex dump.
            AppDomain.CurrentDomain.SetData("password", Service1.ToHexDump(Service1.RC4(Service1.ToHexDump(Service1.RC4(password, key)), key)));
        }

        [Theory]
        [InlineData("authpass123", true)]
        [InlineData("wrongpass123", false)]
        public void DeviceIsRecordedOnlyWithTheRightPassword(string password, bool recorded)
        {
            // Each case starts a service of its own, because the v3 settings differ from the
            // shared v1 fixture. The SHA-256 user matches the agent's snmpd.conf.
            using (var run = new ServiceRun("SNMPType=v3", "SNMPv3User=usersha256", "SNMPv3AuthenticationAlgorithm=SHA256",
                "SNMPv3Pass=" + Hide(password), "SNMPRetrySeconds=1"))
            {
                string device = Path.Combine(run.DevicesDir, "SN4711.txt");

                ServiceRun.AskTime("127.0.0.1");

                // The right password must record the same device line as the v1 test. The wrong
                // one must log the v3 failure and leave no file behind.
                if (recorded)
                {
                    Assert.True(ServiceRun.WaitFor(() => File.Exists(device), 30), run.Log);
                    Assert.Equal("NorsaFen test device;SN4711;printer01.example.test", File.ReadAllText(device));
                }
                else
                {
                    // A failure gets a longer wait than success, 60 seconds against 30, before the
                    // log must name the username check.
                    Assert.True(ServiceRun.WaitFor(() => run.Log.Contains("Check SNMP v3 username"), 60), run.Log);
                    Assert.Contains("SNMPv3 error: 127.0.0.1: SNMPv3", run.Log);
                    Assert.False(File.Exists(device));
                }
            }
        }
    }
}
