/*
 * Exercises the running web app end to end through its HTTP API. All tests share the one App
 * fixture and its databases, so each test uses its own common names or task IDs. Send turns any
 * answer into JSON or into the failing status code. Helpers read back the effects: device rows
 * over the API, raw rows with SQL, settings in ini files, and the scheduled-task state. The tests
 * stand in for that state with a file whose text the app reads and changes. EMC calls work on a
 * database named after their TaskID.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MOSCA_LCM_Web.Tests
{
    public class WebTests : IClassFixture<App>
    {
        private readonly App app;
        /// <summary>
        /// Computed once in local time as yyyy-MM-dd and matched against the date part of
        /// LastContact values the app writes.
        /// </summary>
        private static readonly string Yesterday = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");

        public WebTests(App app)
        {
            this.app = app;
        }

        private JToken Send(string method, string url, object body = null) => Send(app.Http, method, url, body);

        /// <summary>The answer's JSON, or its status code when it is not a success.</summary>
        private static JToken Send(HttpClient http, string method, string url, object body = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), url);
            // A string body is sent as raw JSON, which lets tests post hand-written or malformed
            // calls; any other object is serialized.
            if (body != null)
                request.Content = new StringContent(body as string ?? JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            HttpResponseMessage response = http.Send(request);
            // A failure gives the status as an integer token, so (int) casts read it. Success
            // bodies must be JSON, such as a quoted string read with (string).
            return response.IsSuccessStatusCode ? JToken.Parse(response.Content.ReadAsStringAsync().Result) : (int)response.StatusCode;
        }

        /// <summary>
        /// Always sends a one-element Task array. An omitted auth goes out as null, and with no
        /// devices given the Devices array is empty.
        /// </summary>
        private JToken Emc(string type, string id, string command = "Default", object auth = null, params object[] devices) =>
            Send("POST", "api/EMC", new { Task = new[] { new { TaskType = type, TaskID = id, CommandFile = command } }, Authentication = auth, Devices = devices });

        private static object Dev(string host, string cn, string serial) => new { HostName = host, CommonName = cn, SerialNumber = serial };

        private string TaskFile => Path.Combine(app.Bin, "Tasks", "MOSCA-LCM-Service");

        private void SetTask(string state)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(TaskFile));
            // Null deletes the file to stand for a task that is not installed; File.Delete does
            // not fail when the file is already gone.
            if (state == null)
                File.Delete(TaskFile);
            else
                File.WriteAllText(TaskFile, state);
        }

        private string TaskState() => File.Exists(TaskFile) ? File.ReadAllText(TaskFile) : null;

        /// <summary>
        /// Joins rows with | and columns with spaces, and a null column prints as nothing. For
        /// example, a row of 1, x, c and null gives "1 x c ".
        /// </summary>
        private string Rows(string db, string sql) =>
            string.Join("|", App.Sql(Path.Combine(app.Mosca, db + ".db"), sql).Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));

        private JToken Device(string cn) => ((JArray)Send("GET", "api/Devices")).FirstOrDefault(d => (string)d["CommonName"] == cn);

        private int Insert(string cn)
        {
            Assert.Equal("Device inserted successfully", (string)Send("POST", "api/Devices", new { HostName = "h1", CommonName = cn, SerialNumber = "s1", CommandFile = "Default", Auto = true }));
            // The insert answer carries no ID, so the ID is read back through the listing by the
            // unique common name.
            return (int)Device(cn)["DeviceID"];
        }

        [Theory]
        [InlineData("admin", "adminpass", "admin")]
        [InlineData("user", "userpass", "user")]
        [InlineData("admin", "wrong", "false")]
        public void LoginGivesRoleOnBothRoutes(string user, string password, string role)
        {
            // The PUT route answers with the role for the password alone, or "false" when it
            // matches none; the username is not sent there.
            Assert.Equal(role, (string)Send("PUT", "api/Login", new { Password = password }));
            JToken answer = Send("POST", "api/auth/login", new { Username = user, Password = password });
            // On success, the role claim is read from the token's payload, which is the second
            // dot-separated part decoded from base64url.
            if (role == "false")
                Assert.Equal(401, (int)answer);
            else
                Assert.Equal(role, (string)JObject.Parse(Base64UrlEncoder.Decode(((string)answer["token"]).Split('.')[1]))[ClaimTypes.Role]);
        }

        [Fact]
        public void DevicesInsertListUpdateDelete()
        {
            int id = Insert("crud");
            Assert.Equal("h1 s1 Default True", string.Join(" ", new[] { "HostName", "SerialNumber", "CommandFile", "Auto" }.Select(k => Device("crud")[k])));
            Assert.Equal("Device updated successfully", (string)Send("PUT", "api/Devices", new { DeviceID = id, HostName = "h2", CommonName = "crud2", SerialNumber = "s2", CommandFile = "Renew", Auto = false }));
            Assert.Equal($"{id} h2 s2 Renew False", string.Join(" ", new[] { "DeviceID", "HostName", "SerialNumber", "CommandFile", "Auto" }.Select(k => Device("crud2")[k])));
            Assert.Equal("Device deleted successfully", (string)Send("DELETE", "api/Devices/" + id));
            Assert.Null(Device("crud2"));
        }

        [Fact]
        public void DevicesSetYesterdayAndResetCommand()
        {
            int id = Insert("flags");
            // Writes status and counters straight into the main database so that ResetCommand has
            // values to reset. The expected row shows status 6 turned into 5, both counters zeroed
            // and CommandStatus set.
            App.Sql(Path.Combine(app.Mosca, "MOSCA_LCM.db"), "update LCMDevices set Status = 6, ErrorCounter = 3, LMErrorCounter = 2 where DeviceID = @p0", id);
            Assert.Equal("Device updated successfully", (string)Send("PUT", "api/Devices", new { DeviceID = id, SetYesterday = true }));
            Assert.StartsWith(Yesterday + " ", (string)Device("flags")["LastContact"]);
            Assert.Equal("Device updated successfully", (string)Send("PUT", "api/Devices", new { DeviceID = id, ResetCommand = true }));
            Assert.Equal("5 0 0 Error. Reset.", Rows("MOSCA_LCM", "select Status, ErrorCounter, LMErrorCounter, CommandStatus from LCMDevices where CommonName = 'flags'"));
        }

        [Theory]
        [InlineData("api/CommandFiles")]
        [InlineData("api/EMC")]
        public void CommandFilesListed(string url)
        {
            // Both routes give command file names without extension, comma-separated and in no
            // fixed order. Outside.mlc lies outside LCMCommands and is not among them.
            Assert.Equal(new[] { "Default", "Renew" }, ((string)Send("GET", url)).Split(',').OrderBy(f => f));
        }

        /// <summary>
        /// A missing task file and the start command both answer unknown.
        /// </summary>
        [Theory]
        [InlineData("Ready", "getstate", "ready")]
        [InlineData("Running", "getstate", "running")]
        [InlineData("Disabled", "getstate", "disabled")]
        [InlineData(null, "getstate", "unknown")]
        [InlineData("Ready", "start", "unknown")]
        public void ServiceState(string state, string command, string expected)
        {
            SetTask(state);
            Assert.Equal(expected, (string)Send("PUT", "api/Service", new { Command = command }));
        }

        [Theory]
        [InlineData("Ready", true, "Service for this device started successfully.", "Running")]
        [InlineData("Running", true, "Error! The MOSCA-LCM service is just running. Please try again later.", "Running")]
        [InlineData("Disabled", true, "Error! The MOSCA-LCM service is disabled.", "Disabled")]
        [InlineData(null, true, "Error! The MOSCA-LCM service is not installed as a scheduled task.", null)]
        [InlineData("Ready", false, "Error starting service for this device.", "Ready")]
        public void DevicesStartService(string state, bool known, string message, string after)
        {
            // The common name differs per case because every case writes to the same shared
            // database.
            string cn = "start" + state + known;
            int id = known ? Insert(cn) : 999999;
            SetTask(state);
            Assert.Equal(message, (string)Send("PUT", "api/Devices", new { DeviceID = id, StartService = true }));
            Assert.Equal(after, TaskState());
            string nextRun = new IniFile(app.Mosca + @"\MOSCA_LCM_Service.ini").IniReadValue("Settings", "NextRunOnlyFor");
            // NextRunOnlyFor must name this device exactly when a Ready task was started. Since
            // names are unique per case, a value left by another case compares false.
            Assert.Equal(after == "Running" && state == "Ready", nextRun == cn);
        }

        [Fact]
        public void EmcNormalReplacesDevicesAndRunsTask()
        {
            SetTask("Ready");
            // Names are cleaned before storing, as the expected rows show: h/1 becomes h1, -cnA
            // becomes cnA and S 1 becomes S1.
            Assert.Equal("OK. Task started.", (string)Emc("Normal", "n1", "Default", null, Dev("h/1", "-cnA", "S 1"), Dev("h2", "cnB", "S2")));
            Assert.Equal("Running", TaskState());
            // The service ini is pointed at the task's database, named as the TaskID plus .db.
            Assert.Equal("n1.db", new IniFile(app.Mosca + @"\MOSCA_LCM_Service.ini").IniReadValue("Settings", "DatabaseName"));
            const string query = "select CommonName, HostName, SerialNumber, CommandFile, Auto from LCMDevices order by CommonName";
            Assert.Equal("cnA h1 S1 Default True|cnB h2 S2 Default True", Rows("n1", query));
            SetTask("Ready");
            // A second Normal call with the same TaskID replaces the device list. cnA is gone, cnB
            // takes the new host, serial and command file, and cnC is added.
            Assert.Equal("OK. Task started.", (string)Emc("Normal", "n1", "Renew", null, Dev("h3", "cnB", "S3"), Dev("h4", "cnC", "S4")));
            Assert.Equal("cnB h3 S3 Renew True|cnC h4 S4 Renew True", Rows("n1", query));
        }

        [Fact]
        public void EmcNormalKeepsDeviceWhoseNameIsCleaned()
        {
            SetTask("Ready");
            Emc("Normal", "keep", "Default", null, Dev("h", "cn 4", "s"));
            App.Sql(Path.Combine(app.Mosca, "keep.db"), "update LCMDevices set Status = 3");
            SetTask("Ready");
            // Sending the same device again must keep its row, so the status 3 set by hand
            // survives and the stored name stays cleaned to cn4.
            Assert.Equal("OK. Task started.", (string)Emc("Normal", "keep", "Default", null, Dev("h", "cn 4", "s")));
            Assert.Equal("cn4 3", Rows("keep", "select CommonName, Status from LCMDevices"));
        }

        [Fact]
        public void EmcNormalStoresCheckedCommandFile()
        {
            string mlc = Path.Combine(app.Mosca, "LCMCommands", "My Cmd.mlc");
            File.WriteAllText(mlc, "");
            SetTask("Ready");
            JToken answer = Emc("Normal", "cmd", "My Cmd", null, Dev("h", "cnM", "s"));
            File.Delete(mlc);
            Assert.Equal("OK. Task started.", (string)answer);
            Assert.Equal("My Cmd", Rows("cmd", "select CommandFile from LCMDevices"));
        }

        /// <summary>
        /// Each case gives cnX and cnY different statuses and reads the rows back in the order cnX,
        /// cnY, so the expected string shows which row the task type changed. Force Check dates
        /// only cnX back to yesterday. Reset Errors turns cnX's 6 into 5 with CommandStatus "Error.
        /// Reset." Reset Processes turns cnX's 3 into 0, with empty command columns and yesterday's
        /// date.
        /// </summary>
        [Theory]
        [InlineData("Normal", 1, 2, "1 x c |2 x c ")]
        [InlineData("Force Check", 1, 2, "1 x c {y}|2 x c ")]
        [InlineData("Reset Errors", 6, 2, "5 x Error. Reset. |2 x c ")]
        [InlineData("Reset Processes", 3, 1, "0   {y}|1 x c ")]
        public void EmcTaskTypeBulkUpdate(string type, int status, int otherStatus, string expected)
        {
            string id = "bulk" + type.Replace(" ", "");
            SetTask("Ready");
            Emc("Normal", id, "Default", null, Dev("h", "cnX", "s"), Dev("h", "cnY", "s"));
            // LastContact is cleared so that any date in the result comes from the call under
            // test.
            App.Sql(Path.Combine(app.Mosca, id + ".db"), "update LCMDevices set Status = case CommonName when 'cnX' then @p0 else @p1 end, ActualCommand = 'x', ActualCommandNo = 2, CommandStatus = 'c', LastContact = null", status, otherStatus);
            SetTask("Ready");
            Assert.Equal("OK. Task started.", (string)Emc(type, id, "Default", null, Dev("h", "cnX", "s"), Dev("h", "cnY", "s")));
            Assert.Equal(expected.Replace("{y}", Yesterday), Rows(id, "select Status, ActualCommand, CommandStatus, LastContact from LCMDevices order by CommonName"));
        }

        [Theory]
        [InlineData("Running", "Error. MOSCA-LCM service is still running.")]
        [InlineData("Disabled", "Error. The MOSCA-LCM service is disabled.")]
        [InlineData(null, "Error. The MOSCA-LCM service is not installed as a scheduled task.")]
        public void EmcNormalRefusedUnlessTaskReady(string state, string message)
        {
            SetTask(state);
            Assert.Equal(message, (string)Emc("Normal", "refused" + state, "Default", null, Dev("h", "cnR", "s")));
            // A refused call must leave the task state as it was and the task database without
            // devices.
            Assert.Equal(state, TaskState());
            Assert.Equal("", Rows("refused" + state, "select CommonName from LCMDevices"));
        }

        [Fact]
        public void EmcNormalWritesCredentialsEncrypted()
        {
            var auth = new[] { new { UserAuthUsername = "ru", UserAuthPass = "rp", SystemManagerID = "sm", SystemManagerPass = "sp", PasswordAuthPass = "pa", DomainAuthDomainame = "dom", DomainAuthUser = "du", DomainAuthPass = "dp" } };
            string file = Path.Combine(app.Mosca, "WriteSettings.ini");
            var ini = new IniFile(app.Mosca + @"\WriteSettings.ini");
            DateTime written = DateTime.MinValue;
            // Runs the identical call twice. The second call must leave the file's write time
            // unchanged, so the same credentials do not rewrite WriteSettings.ini.
            for (int call = 0; call < 2; call++)
            {
                SetTask("Ready");
                Assert.Equal("OK. Task started.", (string)Emc("Normal", "cred", "Default", auth));
                // Names are stored as given. The four stored passwords must not contain "rp" and
                // must decrypt, through Globals.DecryptS with Globals.PL(), back to the values
                // sent.
                Assert.Equal("ru sm dom du", string.Join(" ", new[] { "MfpRuiUser", "Username", "LMDomain", "LMUser" }.Select(k => ini.IniReadValue("Credentials", k))));
                string[] stored = new[] { "MfpRuiPass", "Password", "LBPRuiPass", "LMPass" }.Select(k => ini.IniReadValue("Credentials", k)).ToArray();
                Assert.DoesNotContain("rp", stored);
                Assert.Equal("rp sp pa dp", string.Join(" ", stored.Select(s => Globals.DecryptS(s, Globals.PL()))));
                if (call == 1)
                    Assert.Equal(written, File.GetLastWriteTimeUtc(file));
                written = File.GetLastWriteTimeUtc(file);
            }
        }

        [Fact]
        public void EmcStatusGivesTaskStateAndDevices()
        {
            SetTask("Ready");
            Emc("Normal", "stat", "Default", null, Dev("h", "cnS", "s"));
            JToken status = Emc("Status", "stat");
            // The task status reads running after the Normal call has set the task to Running.
            Assert.Equal("stat running cnS", $"{status["Task"]["TaskID"]} {status["Task"]["Status"]} {string.Join(",", status["Devices"].Select(d => d["CommonName"]))}");
            Assert.Equal("Error. Task ID not found.", (string)Emc("Status", "nostat"));
        }

        [Fact]
        public void EmcDeleteRemovesTaskDatabase()
        {
            SetTask("Ready");
            Emc("Normal", "del", "Default", null);
            Assert.True(File.Exists(Path.Combine(app.Mosca, "del.db")));
            Assert.Equal("OK. Task DB deleted.", (string)Emc("Delete", "del"));
            Assert.False(File.Exists(Path.Combine(app.Mosca, "del.db")));
        }

        [Fact]
        public void EmcRefusesOtherAddressAndWhenOff()
        {
            var foreign = new HttpClient(new SocketsHttpHandler
            {
                ConnectCallback = async (context, token) =>
                {
                    var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    socket.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0));
                    await socket.ConnectAsync(context.DnsEndPoint, token);
                    return new NetworkStream(socket, true);
                }
            }) { BaseAddress = app.Http.BaseAddress };
            string delete = "{\"Task\":[{\"TaskType\":\"Delete\",\"TaskID\":\"off\"}]}";
            Assert.Equal(401, (int)Send(foreign, "POST", "api/EMC", delete));
            // A second instance started with EMCAPIEnabled=0 refuses the same call. The main
            // instance accepts the Delete, even though no database was ever made for the task ID
            // off.
            Assert.Equal(401, (int)Send(app.Start("--Security:EMCAPIEnabled=0"), "POST", "api/EMC", delete));
            Assert.Equal("OK. Task DB deleted.", (string)Send("POST", "api/EMC", delete));
        }

        [Fact]
        public void EmptyMoscaFolderIsTheProgramFoldersParent()
        {
            Directory.CreateDirectory(Path.Combine(app.Dir, "LCMCommands"));
            File.WriteAllText(Path.Combine(app.Dir, "LCMCommands", "Parent.mlc"), "");
            // With an empty MOSCAFolder the app uses the parent of its program folder, which is
            // App.Dir, so only Parent.mlc is listed.
            Assert.Equal("Parent", (string)Send(app.Start("--Paths:MOSCAFolder="), "GET", "api/CommandFiles"));
        }

        /// <summary>
        /// The cases are an empty Task list, a TaskID containing ../, a command file that does not
        /// exist, ../Outside (which exists but lies outside LCMCommands), and an unknown task type.
        /// </summary>
        [Theory]
        [InlineData("{\"Task\":[]}", "Error. Invalid call.")]
        [InlineData("{\"Task\":[{\"TaskType\":\"Normal\",\"TaskID\":\"../x\",\"CommandFile\":\"Default\"}],\"Devices\":[]}", "Error. Invalid call.")]
        [InlineData("{\"Task\":[{\"TaskType\":\"Normal\",\"TaskID\":\"e\",\"CommandFile\":\"Missing\"}],\"Devices\":[]}", "Error. CommandFile does not exist.")]
        [InlineData("{\"Task\":[{\"TaskType\":\"Normal\",\"TaskID\":\"e\",\"CommandFile\":\"../Outside\"}],\"Devices\":[]}", "Error. CommandFile does not exist.")]
        [InlineData("{\"Task\":[{\"TaskType\":\"Other\",\"TaskID\":\"e\"}]}", "Error. Unknown Command.")]
        public void EmcRejectsBadCalls(string body, string message)
        {
            Assert.Equal(message, (string)Send("POST", "api/EMC", body));
        }
    }
}
