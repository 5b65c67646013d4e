/*
 * Provides create, read, update and delete for the LCMDevices table in the SQLite file
 * MOSCA_LCM.db under the configured folder, and can start the scheduled MOSCA-LCM-Service task for
 * one device. Each action opens its own connection and runs a parameterized statement. It answers
 * with JSON: the table for GET, a status message otherwise. PUT is overloaded by three flags on
 * the posted model, checked in a fixed order, which replace the normal update with moving
 * LastContact back a day, resetting error counters, or triggering the service. The process and
 * Task Scheduler helpers at the end decide whether the service may be started.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Diagnostics;
using Microsoft.Win32.TaskScheduler;

namespace MOSCA_LCM_Web.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class DevicesController : ControllerBase
    {
        /// <summary>
        /// Resolved through Globals.MOSCAPath for each controller instance; every action builds the
        /// database path from it.
        /// </summary>
        public string MOSCALCMFolder = Globals.MOSCAPath();
      
        [HttpGet]        
        public JsonResult Get()
        {
            // ifnull turns NULL values of these columns into empty strings. The certificate dates
            // are cut to their first ten characters. LastContact is reformatted to minutes, which
            // gives '' when the stored text is not a timestamp SQLite's strftime can parse.
            string query = "select Status, DeviceId, ifnull(HostName,'') as HostName, CommonName, ifnull(SerialNumber,'') as SerialNumber, ifnull(commandfile,'') as CommandFile, Auto,\r\n" +
                            "substr(ifnull(CertDateTLS,''),1,10) as CertDateTLS, ifnull(CertNameTLS,'') as CertNameTLS,\r\n" +
                            "substr(ifnull(CertDate802,''),1,10) as CertDate802, ifnull(CertName802,'') as CertName802,\r\n" +
                            "ifnull(strftime('%Y-%m-%d %H:%M', LastContact),'') as LastContact,\r\n" +
                            "ifnull(ActualCommand,'') as ActualCommand, ifnull(CommandStatus,'') as CommandStatus from LCMDevices";

            DataTable table = new DataTable();

            // Every action rebuilds this same connection string; the database file sits directly
            // in the configured folder.
            string sqliteDatasource = "NoWCHAR = true; Data Source = " + System.IO.Path.Combine(MOSCALCMFolder, "MOSCA_LCM.db");

            using (SQLiteConnection myCon = new SQLiteConnection(sqliteDatasource))
            {
                myCon.Open();
                using (SQLiteCommand myCommand = new SQLiteCommand(query, myCon))
                {
                    SQLiteDataReader myReader = myCommand.ExecuteReader();
                    // DataTable.Load takes its column names from the query aliases, so the JSON
                    // property names are those aliases, for example CertDateTLS.
                    table.Load(myReader);
                    myReader.Close();
                    myCon.Close();
                }
            }

            return new JsonResult(table);                                   
        }

        [HttpPost]      // Insert new
        public JsonResult Post(Models.Devices dev)
        {
            // DeviceID is written as null instead of the posted value. Status, the certificate
            // columns and LastContact are not in the column list, so they get whatever the table
            // supplies.
            string query = "insert into LCMDevices (DeviceID,HostName,CommonName,SerialNumber,CommandFile,Auto)\r\n" +
                            "values (null,@HostName,@CommonName,@SerialNumber,@CommandFile,@Auto)";
            DataTable table = new DataTable();


            string sqliteDatasource = "NoWCHAR = true; Data Source = " + System.IO.Path.Combine(MOSCALCMFolder, "MOSCA_LCM.db");
            
            using (SQLiteConnection myCon = new SQLiteConnection(sqliteDatasource))
            {
                myCon.Open();
                using (SQLiteCommand myCommand = new SQLiteCommand(query, myCon))
                {
                    myCommand.Parameters.AddWithValue("@DeviceID", dev.DeviceID);
                    myCommand.Parameters.AddWithValue("@HostName", dev.HostName);
                    myCommand.Parameters.AddWithValue("@CommonName", dev.CommonName);
                    myCommand.Parameters.AddWithValue("@SerialNumber", dev.SerialNumber);
                    myCommand.Parameters.AddWithValue("@CommandFile", dev.CommandFile);
                    myCommand.Parameters.AddWithValue("@Auto", dev.Auto);                    
                    // The statement returns no rows, so the table stays empty; a SQLite error
                    // propagates as an exception and the success message is not sent.
                    SQLiteDataReader myReader = myCommand.ExecuteReader();
                    table.Load(myReader);
                    myReader.Close();
                    myCon.Close();
                }
            }

            return new JsonResult("Device inserted successfully");
        }

        [HttpPut]      // Update device
        public JsonResult Put(Models.Devices dev)
        {
            // Standard-UPDATE Query   
            string query = "update LCMDevices set Hostname = @Hostname, \r\n" +
                            "CommonName = @CommonName, \r\n" +
                            "SerialNumber = @SerialNumber,\r\n" +
                            "CommandFile = @CommandFile,\r\n" +
                            "Auto = @Auto\r\n" +
                            "where DeviceID=@DeviceID";

            DataTable table = new DataTable();

            string sqliteDatasource = "NoWCHAR = true; Data Source = " + System.IO.Path.Combine(MOSCALCMFolder, "MOSCA_LCM.db");
            // Stays empty if the StartService branch meets a TaskState not handled below, for
            // example Queued, so the client then receives an empty string.
            string resultString = "";

            using (SQLiteConnection myCon = new SQLiteConnection(sqliteDatasource))
            {
                // Only one branch runs per request. SetYesterday wins over ResetCommand, which
                // wins over StartService. The ordinary field update happens only when all three
                // flags are false, so a flagged request never saves edited fields.
                myCon.Open();

                // Setzt in der DB bei diesem Gerät LastContact auf gestern.
                if (dev.SetYesterday)
                {
                    // Uses local time minus 24 hours, not UTC.
                    DateTime my_d = DateTime.Now.AddDays(-1);
                    // Built by hand as yyyy-MM-dd HH:mm:ss with zero padding (month 3 gives 03,
                    // hour 9 gives 09). Get reads the column through strftime, which understands
                    // this layout; a different layout would show LastContact as ''.
                    string the_d = my_d.Year.ToString("D4") + '-' + my_d.Month.ToString("D2") + '-' + my_d.Day.ToString("D2") + ' ' + my_d.Hour.ToString("D2") + ':' + my_d.Minute.ToString("D2") + ':' + my_d.Second.ToString("D2");
                    string query_resetall = "UPDATE LCMDevices SET LastContact = @LastContact WHERE DeviceID=@DeviceID";
                    using (SQLiteCommand myCommand = new SQLiteCommand(query_resetall, myCon))
                    {
                        myCommand.Parameters.AddWithValue("@LastContact", the_d);
                        myCommand.Parameters.AddWithValue("@DeviceID", dev.DeviceID);
                        SQLiteDataReader myReader = myCommand.ExecuteReader();
                        table.Load(myReader);
                        myReader.Close();
                        myCon.Close();
                    }
                    resultString = "Device updated successfully";

                }
                // Setzt in der DB bei diesem Gerät die Fehlerzähler auf 0 und den CommandStatus auf Error
                else if (dev.ResetCommand)
                {
                    // Both error counters go to 0, CommandStatus gets a fixed text and Status the
                    // fixed value 5, all in one statement limited to this DeviceID.
                    string query_resetall = "UPDATE LCMDevices SET ErrorCounter=0,LMErrorCounter=0,CommandStatus='Error. Reset.',Status=5 WHERE DeviceID=@DeviceID";
                    using (SQLiteCommand myCommand = new SQLiteCommand(query_resetall, myCon))
                    {
                        myCommand.Parameters.AddWithValue("@DeviceID", dev.DeviceID);
                        SQLiteDataReader myReader = myCommand.ExecuteReader();
                        table.Load(myReader);
                        myReader.Close();
                        myCon.Close();
                    }
                    resultString = "Device updated successfully";
                }
                else if (dev.StartService) // Startet den Dienst nur für dieses Gerät
                {
                    // erst guggen, ob der Dienst gerade überhaupt läuft oder ob ist gerade ein Lauf dran
                    string myProcessName = "MOSCA-LCM-Service";
                    // Matches the process name case-insensitively. If a process with that name is
                    // already up, the task state is not consulted and the busy message is
                    // returned.
                    if (!IsProcessRunning(myProcessName))
                    {                        
                        // Both checks must pass before anything is started: no process with that
                        // name, and a task state of Ready.
                        TaskState result = GetTaskState(myProcessName);

                            if (result == TaskState.Running)
                            {
                                resultString = "Error! The MOSCA-LCM service is just running. Please try again later.";
                            }
                            else if (result == TaskState.Disabled)
                            {
                                resultString = "Error! The MOSCA-LCM service is disabled.";
                            }
                            else if (result == TaskState.Unknown)
                            {
                                // GetTaskState also returns Unknown when no task with this name
                                // exists, which is why this message speaks of a missing task.
                                resultString = "Error! The MOSCA-LCM service is not installed as a scheduled task.";
                            }
                            else if (result == TaskState.Ready)
                            {
                                // Dem MOSCA-LCM_Service.exe muss mitgegeben werden, dass er nur für dieses Gerät läuft

                                // Da das Programm den Gerätenamen braucht, der später in der CommandFile verwendet wird;
                                // suche den im LCMDevices
                                string myCommonName = "";
                                // A second connection is opened while myCon stays open and is used
                                // only to read the CommonName. If several rows matched, the last
                                // one read would be kept.
                                using (SQLiteConnection myCon2 = new SQLiteConnection(sqliteDatasource))
                                {
                                    myCon2.Open();
                                    string query_findCN = "SELECT CommonName FROM LCMDevices WHERE DeviceID=@DeviceID";
                                    using (SQLiteCommand myCommand2 = new SQLiteCommand(query_findCN, myCon2))
                                    {
                                        myCommand2.Parameters.AddWithValue("@DeviceID", dev.DeviceID);
                                        using (SQLiteDataReader myReader = myCommand2.ExecuteReader())
                                        {
                                            while (myReader.Read())
                                            {
                                                myCommonName = myReader["CommonName"].ToString();
                                            }
                                        }
                                    }
                                }
                                // No row for this DeviceID, or a NULL or empty CommonName
                                // (DBNull.ToString gives ''), ends here without touching the INI
                                // file or the task.
                                if (myCommonName == "")
                                {
                                    resultString = "Error starting service for this device.";
                                }
                                else
                                {
                                    // The INI path is joined with a backslash, so it expects a
                                    // Windows folder; the IniFile constructor creates the folder
                                    // if it is missing.
                                    IniFile objIni = new IniFile(MOSCALCMFolder + @"\MOSCA_LCM_Service.ini");
                                    // Written before the task is started, so the value is already
                                    // on disk when the run begins.
                                    objIni.IniWriteValue("Settings", "NextRunOnlyFor", myCommonName);

                                    // StartTask finds the task again by name and runs it; the
                                    // response neither waits for nor reports the outcome of that
                                    // run.
                                    StartTask(myProcessName);
                                    resultString = "Service for this device started successfully.";
                                }
                            }

                    }
                    else
                    {
                        resultString = "Error! The MOSCA-LCM service is just running. Please try again later.";
                    }
                }
                else
                    // Normaler UPDATE
                {
                    // Overwrites all five editable columns with the posted values, so fields left
                    // out of the request body are written with the model's defaults.
                    using (SQLiteCommand myCommand = new SQLiteCommand(query, myCon))
                    {
                        myCommand.Parameters.AddWithValue("@DeviceID", dev.DeviceID);
                        myCommand.Parameters.AddWithValue("@Hostname", dev.HostName);
                        myCommand.Parameters.AddWithValue("@CommonName", dev.CommonName);
                        myCommand.Parameters.AddWithValue("@SerialNumber", dev.SerialNumber);
                        myCommand.Parameters.AddWithValue("@CommandFile", dev.CommandFile);
                        myCommand.Parameters.AddWithValue("@Auto", dev.Auto);
                        SQLiteDataReader myReader = myCommand.ExecuteReader();
                        table.Load(myReader);
                        myReader.Close();
                        myCon.Close();
                    }
                    // Returned even when no row matched the DeviceID.
                    resultString = "Device updated successfully";
                }
            }
            return new JsonResult(resultString);
        }

        [HttpDelete("{id}")]    // Delete
        public JsonResult Delete(int id)
        {
            string query = "delete from LCMDevices where DeviceID=@DeviceID";

            DataTable table = new DataTable();

            string sqliteDatasource = "NoWCHAR = true; Data Source = " + System.IO.Path.Combine(MOSCALCMFolder, "MOSCA_LCM.db");

            using (SQLiteConnection myCon = new SQLiteConnection(sqliteDatasource))
            {
                myCon.Open();
                using (SQLiteCommand myCommand = new SQLiteCommand(query, myCon))
                {
                    // An id with no matching row deletes nothing, and the success message is still
                    // returned.
                    myCommand.Parameters.AddWithValue("@DeviceID", id);                    
                    SQLiteDataReader myReader = myCommand.ExecuteReader();
                    table.Load(myReader);
                    myReader.Close();
                    myCon.Close();
                }
            }

            return new JsonResult("Device deleted successfully");
        }

        // Prüft, ob ein bestimmter Prozess läuft
        private static bool IsProcessRunning(string processName)
        {
            // ProcessName carries no .exe extension, so the name passed in must not carry one
            // either.
            Process[] processlist = Process.GetProcesses();
            foreach (Process theprocess in processlist)
            {
                if (theprocess.ProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        // Starte ein Programm im Hintergrund
        private static void StartExternalProgram(string programPath, string arguments)
        {
            try
            {
                Process.Start(programPath, arguments);                
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Starten des externen Programms: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the scheduled task's own state, or Unknown when FindTask finds no task with this
        /// name, so a missing task and a task in state Unknown look the same to callers.
        /// </summary>
        private static TaskState GetTaskState(string taskName)
        {
            using (TaskService taskService = new TaskService())
            {
                Microsoft.Win32.TaskScheduler.Task task = taskService.FindTask(taskName, true);
               
                if (task != null)
                {
                    return task.State;
                }

                // Rückgabe von TaskState.Unknown, wenn der Task nicht gefunden wurde.
                return TaskState.Unknown;
            }
        }

        /// <summary>
        /// Runs the named task on demand without checking its state again, so the caller must have
        /// seen Ready first.
        /// </summary>
        private static void StartTask(string taskName)
        {
            using (TaskService taskService = new TaskService())
            {
                Microsoft.Win32.TaskScheduler.Task task = taskService.FindTask(taskName, true);
                if (task != null)
                {
                    task.Run();
                }
                else
                {
                    Console.WriteLine($"Der geplante Task '{taskName}' wurde nicht gefunden.");
                }
            }
        }

    }
}
