/*
 * Sets up one running copy of the web app for tests. The constructor copies the build output into
 * a fresh temporary folder and fills the MOSCA folder with empty command files and two SQLite
 * databases built from the app's own LCMDevices.sql. Only then does it call Start, because each
 * instance is pointed at that folder on its command line. Start can launch further instances with
 * extra settings, each kept in a list so that Dispose can kill them all before deleting the
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace MOSCA_LCM_Web.Tests
{
    /// <summary>
    /// The built web app copied to a temporary folder and run on Kestrel at 127.0.0.1, with a MOSCA
    /// folder holding databases made from the shipped schema and two command files.
    /// </summary>
    public sealed class App : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "mosca-web-" + Guid.NewGuid().ToString("N"));
        public string Bin => Path.Combine(Dir, "app");
        public string Mosca => Path.Combine(Dir, "mosca");
        public readonly HttpClient Http;
        private readonly List<Process> processes = new List<Process>();

        public App()
        {
            // Finds the app's build output by swapping the tests/MOSCA_LCM_Web.Tests part of this
            // assembly's folder for src, so both projects must build into matching bin subfolders.
            string built = AppContext.BaseDirectory.Replace(Path.Combine("tests", "MOSCA_LCM_Web.Tests"), "src");
            foreach (string file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(Bin, Path.GetRelativePath(built, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Directory.CreateDirectory(Path.Combine(Mosca, "LCMCommands"));
            // Outside.mlc sits one level above LCMCommands, for checking that a command file name
            // cannot reach outside that folder.
            foreach (string mlc in new[] { "LCMCommands/Default.mlc", "LCMCommands/Renew.mlc", "Outside.mlc" })
                File.WriteAllText(Path.Combine(Mosca, mlc), "");
            foreach (string db in new[] { "MOSCA_LCM.db", "MOSCA_LCM_Empty.db" })
                Sql(Path.Combine(Mosca, db), File.ReadAllText(Path.Combine(Bin, "LCMDevices.sql")));
            Http = Start();
        }

        /// <summary>Starts one more instance of the app on a free port and waits until it answers.</summary>
        public HttpClient Start(params string[] args)
        {
            // Binding port 0 lets the system pick a free port, which is released again so the app
            // can listen on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Bin, RedirectStandardOutput = true, RedirectStandardError = true };
            // Extra args come after the defaults, and with command-line configuration the later
            // value of a key wins, so a caller can override MOSCAFolder.
            foreach (string arg in new[] { "MOSCA_LCM_Web.dll", "--urls", $"http://127.0.0.1:{port}", "--Paths:MOSCAFolder=" + Mosca }.Concat(args))
                info.ArgumentList.Add(arg);
            Process process = Process.Start(info);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            processes.Add(process);
            var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
            // Polls every 100 ms. Once 300 tries have failed or the process has exited, the filter
            // no longer matches and the last exception is thrown.
            for (int i = 0; ; i++)
            {
                try
                {
                    http.GetAsync("api/CommandFiles").Result.EnsureSuccessStatusCode();
                    return http;
                }
                catch (Exception) when (i < 300 && !process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public static DataTable Sql(string db, string sql, params object[] values)
        {
            var table = new DataTable();
            using (var connection = new SQLiteConnection("Data Source = " + db))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                {
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                        table.Load(reader);
                }
            }
            return table;
        }

        public void Dispose()
        {
            foreach (Process process in processes)
            {
                process.Kill(true);
                process.WaitForExit();
            }
            Directory.Delete(Dir, true);
        }
    }
}
