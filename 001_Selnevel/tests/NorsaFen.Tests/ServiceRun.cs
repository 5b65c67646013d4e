/*
 * Runs the NorsaFen service as a separate process for integration tests. The constructor prepares
 * an isolated folder and starts the service. It returns only once the debug log reports that NTP
 * requests are being served. Tests then send requests with AskTime and inspect Log, Output or
 * DevicesDir. Dispose stops the service and removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NorsaFen.Tests
{
    /// <summary>
    /// NorsaFen started with mono-service from a temporary copy of its build output, with the
    /// given "Key=Value" settings replacing those of the shipped NorsaFen.ini.
    /// </summary>
    public sealed class ServiceRun : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "norsafen-" + Guid.NewGuid().ToString("N"));
        public readonly DateTime Started = DateTime.UtcNow;
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();

        public ServiceRun(params string[] settings)
        {
            string testBin = AppDomain.CurrentDomain.BaseDirectory;
            // The folder above the test's output folder names the build configuration, so tests
            // use the service built in the same configuration.
            string configuration = new DirectoryInfo(testBin).Parent.Name;
            string bin = Path.GetFullPath(Path.Combine(testBin, "../../../../../src/NorsaFen/bin", configuration, "net48"));
            foreach (string dir in Directory.GetDirectories(bin, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dir.Replace(bin, Dir));
            // Without the log and device files of an earlier run from the build folder
            foreach (string file in Directory.GetFiles(bin, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".txt")))
                File.Copy(file, file.Replace(bin, Dir));

            string ini = Path.Combine(Dir, "NorsaFen.ini");
            // Each ini line is replaced by the first setting whose text before '=' matches the
            // line's key; settings with no matching line are not added.
            File.WriteAllLines(ini, File.ReadAllLines(ini).Select(line =>
                settings.FirstOrDefault(s => line.StartsWith(s.Split('=')[0] + "=")) ?? line));

            var start = new ProcessStartInfo("mono-service", $"-l:{Dir}/NorsaFen.lock -d:{Dir} {Dir}/NorsaFen.exe --no-daemon")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Lets Mono map Windows-style paths and mismatched file-name case onto the real files.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            process = Process.Start(start);
            // These handlers run on other threads, which is why they share the lock that Output
            // uses.
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // On timeout the service is stopped and its folder removed before throwing, and the
            // message carries the log and the console output.
            if (!WaitFor(() => Log.Contains("Listening to NTP requests"), 30))
            {
                Dispose();
                throw new InvalidOperationException("NorsaFen did not start: " + Log + Output);
            }
        }

        public string Log
        {
            get
            {
                string path = Path.Combine(Dir, "DebugLog.txt");
                return File.Exists(path) ? File.ReadAllText(path) : "";
            }
        }

        /// <summary>stdout and stderr of the service process.</summary>
        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public string DevicesDir
        {
            get { return Path.Combine(Dir, "NewDevices"); }
        }

        /// <summary>
        /// Checks at least once, then every 200 ms until the condition holds or the deadline
        /// passes, so a wait can overrun by one sleep.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, double seconds)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(200);
            }
            return true;
        }

        /// <summary>Sends an NTP client request from the given local address to 127.0.0.1:123.</summary>
        public static byte[] AskTime(string from)
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Parse(from), 0)))
            {
                udp.Client.ReceiveTimeout = 5000;
                byte[] request = new byte[48];
                request[0] = 0x1B; // version 3, mode 3 (client)
                udp.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, 123));
                IPEndPoint remote = null;
                return udp.Receive(ref remote);
            }
        }

        public void Dispose()
        {
            string lockFile = Path.Combine(Dir, "NorsaFen.lock");
            // mono-service keeps the daemon's process id in this lock file. SIGTERM asks the
            // daemon to stop, and it is killed only after 15 s.
            if (File.Exists(lockFile))
                Process.Start("kill", "-TERM " + File.ReadAllText(lockFile).Trim()).WaitForExit();
            if (!process.WaitForExit(15000))
                process.Kill();
            // Logs and device files are deleted with the folder, so check them before disposing.
            Directory.Delete(Dir, true);
        }
    }
}
