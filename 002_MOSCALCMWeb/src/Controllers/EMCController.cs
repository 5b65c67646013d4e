/*
 * Exposes a loopback-only endpoint that drives the MOSCA-LCM scheduled task. Post reads the first
 * task entry and maps its TaskID to a per-task SQLite database in the MOSCA folder. Depending on
 * the task type, it then syncs the posted devices into that database and starts the task, reports
 * the task state plus all device rows, or deletes the database. Before a run it points the service
 * INI at the task database, requires the scheduled task to be idle and refreshes stored
 * credentials. Get lists the available command files. CleanUp normalises device names so stored
 * and posted names compare equal, and IsWithinFolder keeps derived file paths inside their base
 * folder.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using System;
using System.IO;
using System.Data.SQLite;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32.TaskScheduler;
using System.Data.Common;
using System.Data;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Task = System.Threading.Tasks.Task;
using MOSCA_LCM_Web.Models;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Text;

namespace MOSCA_LCM_Web.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class EMCController : ControllerBase
    {
        /// <summary>
        /// The folder, PL and the enable flag come from Globals when the controller is created.
        /// Every file path below is built from MOSCALCMFolder.
        /// </summary>
        public string MOSCALCMFolder = Globals.MOSCAPath();
        public string PL = Globals.PL();
        public bool APIEnabled = Globals.EMCAPIEnabled();

        [HttpPost]
        public IActionResult Post([FromBody] IncomingRequest request)
        {
            var dbPath = Path.Combine(MOSCALCMFolder, "MOSCA_LCM.db");

            //IP Filter
            var remoteIp = HttpContext.Connection.RemoteIpAddress?.ToString();
            string command = "";


            // Überprüf, ob die IP-Adresse 127.0.0.1 ist und API-Freigabe vorliegt
            if (remoteIp != "127.0.0.1" && remoteIp != "::1" || !APIEnabled)
            {
                // Because && binds tighter than ||, the call is refused when the peer is neither
                // IPv4 nor IPv6 loopback, or whenever the API is disabled. A null remote address
                // also counts as non-loopback.
                return Unauthorized("Access denied!"); // HTTP 401 Unauthorized
            }


            // Überprüfe, ob Task korrekt mitgeschickt wurde und starte das LCM, wenn möglich
            if (request.Task == null || request.Task.Count == 0)
            {
                return new JsonResult($"Error. Invalid call.");
            }

            // Zugriff auf den ersten Eintrag der Task-Liste
            string taskType = request.Task[0].TaskType;
            // Only Task[0] is read; any further entries in the list are ignored.
            string receivedId = request.Task[0].TaskID;

            // Schreibe Task-Daten in die Konsole
            command = request.Task[0].CommandFile; // CommandFile extrahieren
            // The command name is only logged here; it is checked against LCMCommands only for the
            // run-type tasks below.
            Console.WriteLine($"TaskType: {taskType}, TaskID: {receivedId}, CommandFile: {command}");

            // Each TaskID gets its own database file, so TaskID "42" maps to 42.db in
            // MOSCALCMFolder. This replaces the path set at the top for every branch that follows,
            // including Status and Delete.
            dbPath = Path.Combine(MOSCALCMFolder, receivedId + ".db");
            // GetFullPath resolves ".." segments before the comparison. A TaskID such as "..\x"
            // therefore lands outside the folder and the call is rejected before any file is
            // touched.
            if (!IsWithinFolder(MOSCALCMFolder, dbPath))
            {
                return new JsonResult($"Error. Invalid call.");
            }
            // The run branch records in this INI which database file the service should work on.
            var ConfigFilePath = MOSCALCMFolder + "\\MOSCA_LCM_Service.ini";
            var iniFile = new IniFile(ConfigFilePath);

            // These four task types share the whole run path. They differ only in the extra bulk
            // update applied inside the device loop.
            if (taskType == "Normal" || taskType == "Force Check" || taskType == "Reset Errors" || taskType == "Reset Processes")
            {
                // Überprüfe, ob CommandFile existiert
                var CommFile = Path.Combine(MOSCALCMFolder, "LCMCommands", command + ".mlc");
                // The command name is checked twice: the resulting .mlc path must stay inside
                // LCMCommands, and the file must exist there.
                if (!IsWithinFolder(Path.Combine(MOSCALCMFolder, "LCMCommands"), CommFile) || System.IO.File.Exists(CommFile) == false )
                {
                    return new JsonResult($"Error. CommandFile does not exist.");
                }

                // Überprüfe, ob DB Datei existiert. Wenn nicht, kopiere die leere DB Datei.
                if (System.IO.File.Exists(dbPath) == false)
                {
                    // Pfad zur Kopierdatei
                    string sourceFile = Path.Combine(MOSCALCMFolder, "MOSCA_LCM_Empty.db");

                    // Überprüfe ob die Datei Quelldatei existiert
                    if (System.IO.File.Exists(sourceFile))
                    {
                        // Kopiere die Datei und überschreibe die Datei im Zielordner, falls sie bereits existiert
                        System.IO.File.Copy(sourceFile, dbPath, true);
                        // A new TaskID starts from a copy of MOSCA_LCM_Empty.db, and the queries
                        // below rely on that copy holding an LCMDevices table.
                        Console.WriteLine("Copied a new database.");

                        // Schreibe den Namen der DB Datei in die Config. Achtung! es wird auch ein neuer Task Eintrag geschrieben!
                        // Damit müssen Änderungen berücksichtig werden
                        iniFile.IniWriteValue("Settings", "DatabaseName", receivedId + ".db");
                    }
                    else
                    {
                        Console.WriteLine("Could not find source DB.");
                        // Without the template there is no database to work on, so the call ends
                        // before the service state, the credentials or the device rows are
                        // touched.
                        return new JsonResult($"Error. MOSCA DB error.");
                    }
                }
                else
                {
                    // Schreibe den Namen der DB Datei in die Config. Achtung! es wird auch ein neuer Task Eintrag geschrieben!
                    // Damit müssen Änderungen berücksichtig werden

                     iniFile.IniWriteValue("Settings", "DatabaseName", receivedId + ".db");
                }



                // Überprüfen, ob der Dienst noch läuft
                string serviceName = "MOSCA-LCM-Service";
                // DatabaseName has already been written at this point, so the INI keeps the new
                // value even when this check rejects the call. Ready continues silently. Running,
                // Disabled and Unknown return errors. Any other state falls through and the run
                // proceeds.
                TaskState state = GetTaskState(serviceName);
                if (state == TaskState.Ready)
                {
                    // Service ist gestoppt. Alles ok!
                }
                else if (state == TaskState.Running)
                {
                    return new JsonResult($"Error. MOSCA-LCM service is still running.");
                }
                else if (state == TaskState.Disabled)
                {
                    return new JsonResult($"Error. The MOSCA-LCM service is disabled.");
                }
                else if (state == TaskState.Unknown)
                {
                    return new JsonResult($"Error. The MOSCA-LCM service is not installed as a scheduled task.");
                }


                // Überschreiben der Credentials in WriteSettings.ini und verschlüsseln mit Hostname als KEY
                if (request.Authentication != null && request.Authentication.Count > 0)
                {
                    // Only Authentication[0] is used. Each field is compared with what
                    // WriteSettings.ini already holds and written only when it differs. Password
                    // fields are compared after Globals.DecryptS with PL and stored through
                    // Globals.EncryptS, while name fields are stored as sent.
                    string credFile = MOSCALCMFolder + "\\WriteSettings.ini"; 
                    var credconfig = new IniFile(credFile);
                    //credentials verschlüsselt

                    string ruiuser = request.Authentication[0].UserAuthUsername  ;
                    if (ruiuser != credconfig.IniReadValue("Credentials", "MfpRuiUser"))
                    {
                        //Write WriteSettings file
                        credconfig.IniWriteValue("Credentials", "MfpRuiUser", ruiuser  );
                    }

                    string ruipass = request.Authentication[0].UserAuthPass;
                    // Decrypting the stored value first means an unchanged password causes no
                    // rewrite of the INI entry.
                    if (ruipass != Globals.DecryptS(credconfig.IniReadValue("Credentials", "MfpRuiPass"), PL))
                    {
                        //Encrypt PW and write WriteSettings file
                        credconfig.IniWriteValue("Credentials", "MfpRuiPass", Globals.EncryptS(ruipass, PL));
                    }

                    // SystemManagerID and SystemManagerPass are stored under the plain Username
                    // and Password keys.
                    string commonuser = request.Authentication[0].SystemManagerID;
                    if (commonuser != credconfig.IniReadValue("Credentials", "Username"))
                    {
                        //Write WriteSettings file
                        credconfig.IniWriteValue("Credentials", "Username", commonuser );
                    }

                    string commonpass = request.Authentication[0].SystemManagerPass ;
                    if (commonpass  != Globals.DecryptS(credconfig.IniReadValue("Credentials", "Password"), PL))
                    {
                        //Encrypt PW and write WriteSettings file
                        credconfig.IniWriteValue("Credentials", "Password", Globals.EncryptS(commonpass , PL));
                    }

                    // PasswordAuthPass is stored under the LBPRuiPass key; there is no matching
                    // user name field.
                    string rizpass = request.Authentication[0].PasswordAuthPass;
                    if (rizpass  != Globals.DecryptS(credconfig.IniReadValue("Credentials", "LBPRuiPass"), PL))
                    {
                        //Encrypt PW and write WriteSettings file
                        credconfig.IniWriteValue("Credentials", "LBPRuiPass", Globals.EncryptS(rizpass, PL));
                    }

                    // The three domain fields map to the LMDomain, LMUser and LMPass keys.
                    string mydomain = request.Authentication[0].DomainAuthDomainame  ;
                    if (mydomain  != credconfig.IniReadValue("Credentials", "LMDomain"))
                    {
                        //Write WriteSettings file
                        credconfig.IniWriteValue("Credentials", "LMDomain", mydomain  );
                    }

                    string mydomainuser = request.Authentication[0].DomainAuthUser  ;
                    if (mydomainuser  != credconfig.IniReadValue("Credentials", "LMUser"))
                    {
                        //Write WriteSettings file
                        credconfig.IniWriteValue("Credentials", "LMUser", mydomainuser );
                    }

                    string mydomainpass = request.Authentication[0].DomainAuthPass  ;
                    if (mydomainpass != Globals.DecryptS(credconfig.IniReadValue("Credentials", "LMPass"), PL)) 
                    {
                        //Encrypt PW and write WriteSettings file
                        credconfig.IniWriteValue("Credentials", "LMPass", Globals.EncryptS(mydomainpass , PL));
                    }

                }



                // Connection String für SQLite
                var connectionString = $"NoWCHAR = true; Data Source = {dbPath}";

                // Verbindung zur Datenbank herstellen
                using var connection = new SQLiteConnection(connectionString);
                // The connection stays open for the whole run branch and is disposed when the
                // method returns, after the transaction block has finished.
                connection.Open();


                // Transaktion starten
                using (var transaction = connection.BeginTransaction())
                {
                    // Device sync runs in one transaction: read the stored names, delete those no
                    // longer posted, then update or insert each posted device. A failure before
                    // Commit therefore leaves the database as it was.
                    try
                    {
                        // Schritt 1: Vorhandene Einträge aus der Datenbank abrufen
                        var existingDevices = new HashSet<string>();
                        string CheckQuery = "SELECT CommonName FROM LCMDevices";
                        using (var checkCommand = new SQLiteCommand(CheckQuery, connection))
                        {
                            using var reader = checkCommand.ExecuteReader();
                            while (reader.Read())
                            {
                                // Names written by this method always pass through CleanUp, so
                                // stored names compare directly with cleaned posted names.
                                existingDevices.Add(reader.GetString(0));
                            }
                        }

                        // Schritt 2: Geräte löschen, die in den Daten nicht mehr vorhanden sind
                        var currentDevices = new HashSet<string>(request.Devices.Select(d => CleanUp(d.CommonName)));
                        // A null Devices list makes the Select above throw, which lands in the
                        // catch and rolls back. Example: stored {A, B} and posted {B, C} deletes A
                        // here, then updates B and inserts C below.
                        foreach (var existingDevice in existingDevices)
                        {
                            if (!currentDevices.Contains(existingDevice))
                            {
                                // Gerät löschen
                                string deleteQuery = "DELETE FROM LCMDevices WHERE CommonName = @CommonName";
                                using var deleteCommand = new SQLiteCommand(deleteQuery, connection);
                                deleteCommand.Parameters.AddWithValue("@CommonName", existingDevice);
                                deleteCommand.ExecuteNonQuery();
                            }
                        }

                        // existingDevices is not updated inside this loop. If two new devices
                        // clean to the same name, both go through the insert path.
                        foreach (var device in request.Devices)
                        {
                            // Prüfen, ob der Eintrag bereits existiert
                            if (existingDevices.Contains(CleanUp(device.CommonName)))
                            {
                                // Eintrag existiert -> Update durchführen
                                string UpdateQuery = @"
                                    UPDATE LCMDevices 
                                    SET HostName = @HostName, SerialNumber = @SerialNumber, CommandFile = @CommandFile, Auto = @Auto 
                                    WHERE CommonName = @CommonName";
                                using (var updateCommand = new SQLiteCommand(UpdateQuery, connection))
                                {
                                    updateCommand.Parameters.AddWithValue("@HostName", CleanUp(device.HostName));
                                    updateCommand.Parameters.AddWithValue("@SerialNumber", CleanUp(device.SerialNumber));
                                    updateCommand.Parameters.AddWithValue("@CommandFile", command);
                                    // Every update and insert sets Auto to true and stores the
                                    // CommandFile of this call, so all posted devices end up on
                                    // the same command file.
                                    updateCommand.Parameters.AddWithValue("@Auto", true);
                                    updateCommand.Parameters.AddWithValue("@CommonName", CleanUp(device.CommonName));
                                    updateCommand.ExecuteNonQuery();
                                }

                                // Zusatztaks
                                string lastContact = "";
                                DateTime currDate= DateTime.Now;
                                currDate = currDate.AddDays(-1);
                                // lastContact is the day before the current local date, formatted
                                // yyyy-MM-dd.
                                lastContact = currDate.ToString("yyyy-MM-dd");

                                // The task-type updates sit inside the per-device loop. Each runs
                                // once for every posted device that already existed and touches
                                // all matching rows, not just this device. When no posted device
                                // existed before, none of them runs.
                                if( taskType == "Force Check")
                                    {
                                    // set lastcontact to trigger device check
                                    string UpdateQuery2 = @"
                                        UPDATE LCMDevices SET LastContact = @LastContact WHERE Status=1";
                                    // Force Check backdates LastContact to yesterday on every row
                                    // with Status 1.
                                    using (var updateCommand = new SQLiteCommand(UpdateQuery2, connection))
                                    {
                                        updateCommand.Parameters.AddWithValue("@LastContact", lastContact);
                                        updateCommand.ExecuteNonQuery();
                                    }
                                }

                                if (taskType == "Reset Errors")
                                {
                                    // Reset Error Counters and ErrorStatus
                                    string UpdateQuery2 = @"
                                        UPDATE LCMDevices SET ErrorCounter=0,LMErrorCounter=0,CommandStatus='Error. Reset.', 
                                        Status=5 WHERE Status=6 AND ActualCommandNo>0";
                                    // Only rows with Status 6 and a positive ActualCommandNo
                                    // change: both counters go to 0, Status to 5 and CommandStatus
                                    // to 'Error. Reset.'.
                                    using (var updateCommand = new SQLiteCommand(UpdateQuery2, connection))
                                    {
                                        updateCommand.ExecuteNonQuery();
                                    }
                                }

                                if (taskType == "Reset Processes")
                                {
                                    // Reset Processes unless offline, working on, or error
                                    string UpdateQuery2 = @"
                                        UPDATE LCMDevices SET ActualCommand='',CommandStatus='',WorkingOn='',CommandHandle=0,ErrorTime=null, 
                                        ErrorCounter=0,LMErrorCounter=0,Status=0,ActualCommandNo=0,LastSSLCertCheck=null,Last802CertCheck=null, 
                                        LastContact = @LastContact WHERE Status <> 1 AND Status <> 7";
                                    // Every row whose Status is neither 1 nor 7 goes back to
                                    // Status 0. Its command fields are emptied, counters and
                                    // CommandHandle are zeroed, error and certificate-check times
                                    // are nulled, and LastContact is set to yesterday.
                                    using (var updateCommand = new SQLiteCommand(UpdateQuery2, connection))
                                    {
                                        updateCommand.Parameters.AddWithValue("@LastContact", lastContact);
                                        updateCommand.ExecuteNonQuery();
                                    }
                                }

                            }
                            else
                            {
                                // Eintrag existiert nicht -> Insert durchführen
                                string InsertQuery = @"
                                    INSERT INTO LCMDevices (DeviceID, HostName, CommonName, SerialNumber, CommandFile, Auto)
                                    VALUES (NULL, @HostName, @CommonName, @SerialNumber, @CommandFile, @Auto)";
                                // DeviceID is passed as NULL, which leaves its value to the
                                // table's column definition.
                                using (var insertCommand = new SQLiteCommand(InsertQuery, connection))
                                {
                                    insertCommand.Parameters.AddWithValue("@HostName", CleanUp(device.HostName));
                                    insertCommand.Parameters.AddWithValue("@CommonName", CleanUp(device.CommonName));
                                    insertCommand.Parameters.AddWithValue("@SerialNumber", CleanUp(device.SerialNumber));
                                    insertCommand.Parameters.AddWithValue("@CommandFile", command);
                                    insertCommand.Parameters.AddWithValue("@Auto", true);
                                    insertCommand.ExecuteNonQuery();
                                }
                            }
                        }

                        // Transaktion bestätigen
                        transaction.Commit();

                        // Starte LCM-Task
                        StartTask(serviceName);

                        // StartTask runs only after Commit, so the service starts against
                        // committed rows. If the task cannot be found, StartTask just logs it and
                        // this still reports OK.
                        return new JsonResult($"OK. Task started.");

                    }
                    catch (Exception ex)
                    {
                        // Transaktion zurückrollen, falls ein Fehler auftritt (nach dem Commit hat sie keine Verbindung mehr)
                        if (transaction.Connection != null)
                            transaction.Rollback();
                        // Failures come back as a JSON string starting with "Error.", like every
                        // outcome of Post other than the 401, rather than as an HTTP error status.
                        return new JsonResult($"Error. Message: {ex.Message}");
                    }
                }
            }

            else if (taskType == "Status")
            {
                // Status Service und Datenbank
                // Überprüfen, ob der Dienst noche läuft
                string serviceName = "MOSCA-LCM-Service";
                TaskState state = GetTaskState(serviceName);
                // Task states other than the four listed leave serviceStatus as an empty string.
                string serviceStatus = "";
                if (state == TaskState.Ready)
                {
                    serviceStatus = "ready";
                }
                else if (state == TaskState.Running)
                {
                    serviceStatus = "running";
                }
                else if (state == TaskState.Disabled)
                {
                    serviceStatus = "disabled";
                }
                else if (state == TaskState.Unknown)
                {
                    serviceStatus = "unknown";
                }

                // Status never creates a database; a TaskID whose file is missing is reported as
                // not found.
                if (System.IO.File.Exists(dbPath) == false)
                {
                    return new JsonResult($"Error. Task ID not found.");
                }

                // ifnull turns NULL text columns into empty strings, substr keeps the first 10
                // characters of both certificate dates, and LastContact is formatted down to
                // minutes. Status, DeviceId, CommonName and Auto are returned as stored.
                string Query = @"select Status, DeviceId, ifnull(HostName,'') as HostName, CommonName, ifnull(SerialNumber,'') as SerialNumber, ifnull(commandfile,'') as CommandFile, Auto,
                        substr(ifnull(CertDateTLS,''),1,10) as CertDateTLS, ifnull(CertNameTLS,'') as CertNameTLS,
                        substr(ifnull(CertDate802,''),1,10) as CertDate802, ifnull(CertName802,'') as CertName802,
                        ifnull(strftime('%Y-%m-%d %H:%M', LastContact),'') as LastContact,
                        ifnull(ActualCommand,'') as ActualCommand, ifnull(CommandStatus,'') as CommandStatus from LCMDevices";


                // DB Connect
                DataTable data = new DataTable();

                var connectionString = $"NoWCHAR = true; Data Source = {dbPath}";

                using (SQLiteConnection connection = new SQLiteConnection(connectionString))
                {
                    connection.Open();

                    using (SQLiteCommand queryCommand = new SQLiteCommand(Query, connection))
                    {
                        using (SQLiteDataReader reader = queryCommand.ExecuteReader())
                        {
                            // DataTable.Load copies every row into memory, so the connection can
                            // close before the JSON is built.
                            data.Load(reader);
                            reader.Close();
                        }
                        connection.Close();
                    }
                }


                // Convert results to JSON Array
                JArray jsonArray = JArray.Parse(JsonConvert.SerializeObject(data ));

                // Newtonsoft serialises a DataTable as an array with one object per row, keyed by
                // column name. The response is shaped {"Task": {"TaskID", "Status"}, "Devices":
                // [...]}.
                var jsonObj = new JObject
                {
                    ["Task"] = new JObject
                            {
                                ["TaskID"] = receivedId,
                                ["Status"] = serviceStatus
                            }
                    ,
                    ["Devices"] = jsonArray
                };

                return new JsonResult(jsonObj);

            }

            else if (taskType == "Delete")
            {

                // A missing file returns the same OK as a successful delete, so a repeated Delete
                // still reports success.
                if (System.IO.File.Exists(dbPath))
                {
                    try
                    {
                        System.IO.File.Delete(dbPath);
                        return new JsonResult($"OK. Task DB deleted.");
                    }
                    catch (Exception ex)
                    {
                        return new JsonResult($"Error. Task DB could not be deleted: {ex.Message}");
                    }
                }
                else
                {
                    return new JsonResult($"OK. Task DB deleted.");
                }


            }

            else
            {
                // Task types are matched case-sensitively against the exact strings above;
                // anything else ends here.
                return new JsonResult($"Error. Unknown Command.");
            }

        }




        /// <summary>
        /// Returns the base names of the .mlc files in LCMCommands as one comma-joined string.
        /// Files A.mlc and B.mlc give "A,B", and an empty folder gives "". Directory.GetFiles
        /// throws if LCMCommands does not exist.
        /// </summary>
        [HttpGet]
        public JsonResult Get()
        {
            // Get all CommandFiles
            string[] fileNames = Directory.GetFiles(Path.Combine(MOSCALCMFolder, "LCMCommands"), "*.mlc");
            string allFiles = "";
            foreach (var file in fileNames)
            {
                string name = Path.GetFileName(file);
                // Dropping the last four characters removes the ".mlc" extension.
                name = name.Substring(0, name.Length - 4);
                allFiles = allFiles + name + ",";
            }
            // Trim removes the trailing comma left by the loop.
            allFiles = allFiles.Trim(',');
            return new JsonResult(allFiles);
        }


        // Prüft, ob ein Prozess aktiv ist
        private static bool IsProcessRunning(string processName)
        {
            // Alle laufenden Prozesse abrufen
            Process[] processes = Process.GetProcesses();

            // Überprüfen, ob ein Prozess mit dem angegebenen Namen existiert
            foreach (var process in processes)
            {
                // ProcessName carries no ".exe" suffix, so the name must be passed without it. The
                // comparison ignores case.
                if (process.ProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase))
                {
                    return true; // Prozess läuft
                }
            }

            return false; // Prozess läuft nicht
        }


        /// <summary>
        /// Start failures are written to the console and not rethrown, so the caller gets no result
        /// either way.
        /// </summary>
        private static void StartExternalProgram(string programPath, string arguments)
        {
            try
            {
                // Erstellen eines neuen Prozesses und Starten des externen Programms
                Process.Start(programPath, arguments);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Fehler beim Starten des externen Programms: {ex.Message}");
            }
        }


        // Method to get the status of a task
        private static TaskState GetTaskState(string taskName)
        {
            using (TaskService taskService = new TaskService())
            {
                // FindTask with true searches all task folders. A null result, meaning no matching
                // task, is reported as TaskState.Unknown.
                Microsoft.Win32.TaskScheduler.Task task = taskService.FindTask(taskName,true);
                if (task != null)
                {
                    return task.State;
                }
                else
                {
                    return TaskState.Unknown; // Task not found
                }
            }
        }

        // Method to start a task
        private static void StartTask(string taskName)
        {
            using (TaskService taskService = new TaskService())
            {
                Microsoft.Win32.TaskScheduler.Task task = taskService.FindTask(taskName, true);
                if (task != null)
                {
                    // Run asks Task Scheduler to start the task and returns without waiting for it
                    // to finish.
                    task.Run();
                }
                else
                {
                    Console.WriteLine($"Der geplante Task '{taskName}' wurde nicht gefunden.");
                }
            }
        }


        // Prüft, ob ein Pfad innerhalb des angegebenen Ordners liegt
        private static bool IsWithinFolder(string baseFolder, string path)
        {
            // Both sides go through GetFullPath, and the base gets a trailing separator so that
            // "C:\MOSCA2\x" does not count as inside "C:\MOSCA". Example: base "C:\MOSCA" with
            // path "C:\MOSCA\..\a.db" resolves to "C:\a.db" and returns false. An empty base
            // stands for the current directory.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Keeps only ASCII letters, digits, '.', '-', '+' and '_', dropping every other character,
        /// then trims hyphens from both ends. For example, " -my host!- " becomes "myhost", and
        /// "ä-b" becomes "-b" and then "b". A null input throws when enumerated.
        /// </summary>
        private static string CleanUp(string input )
        {
            StringBuilder result = new StringBuilder();
            bool lastWasHyphen = false;

            foreach (char c in input)
            {
                // Zeichen ist a-z, A-Z, 0-9, `.`, `-`, `+` oder `_`
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '.' || c == '-' || c == '+' || c == '_')
                {
                    result.Append(c);
                    lastWasHyphen = (c == '-');
                }
            }

            // Entferne führende und nachfolgende Bindestriche
            return result.ToString().Trim('-');
        }

    }



}
