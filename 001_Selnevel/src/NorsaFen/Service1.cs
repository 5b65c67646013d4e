using System;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using System.Timers;

namespace NorsaFen
{
    using System.Net.Sockets;

    using NtpBase;

    using NtpClient;

    using SnmpSharpNet;


    public class Service1 : ServiceBase
    {
        static string exePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        static string myWorkDir = exePath + "\\";
        public struct SYSTEMTIME
        {
            public ushort Year;
            public ushort Month;
            public ushort DayOfWeek;
            public ushort Day;
            public ushort Hour;
            public ushort Minute;
            public ushort Second;
            public ushort Milliseconds;

            public SYSTEMTIME(DateTime dt)
            {
                Year = (ushort)dt.Year;
                Month = (ushort)dt.Month;
                DayOfWeek = (ushort)dt.DayOfWeek;
                Day = (ushort)dt.Day;
                Hour = (ushort)dt.Hour;
                Minute = (ushort)dt.Minute;
                Second = (ushort)dt.Second;
                Milliseconds = (ushort)dt.Millisecond;
            }
        }
        private System.Timers.Timer timer;
        private System.ComponentModel.IContainer components = null;
        static string SNMPType = "";
        static string SNMPCommunity = "";
        static string SNMPv3AuthenticationAlgorithm = "";
        static string SNMPv3User = "";
        static string SNMPv3Pass = "";
        static string DebugLog = "";
        static string TimeServerAddress = "";
        static int SyncTimeMinutes = 0;
        static int MinuteCounter = 0;

        static int RetrySeconds = 5;


        public Service1()
        {
            InitializeComponent();
            timer = new System.Timers.Timer(60000);  // every minute
            timer.AutoReset = true;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                myIniFile = new IniFile(myWorkDir + "NorsaFen.ini");

                SNMPType = myIniFile.IniReadValue("Settings", "SNMPType");
                SNMPCommunity = myIniFile.IniReadValue("Settings", "SNMPCommunity");
                SNMPv3AuthenticationAlgorithm = myIniFile.IniReadValue("Settings", "SNMPv3AuthenticationAlgorithm");
                if (SNMPv3AuthenticationAlgorithm != "SHA1" && SNMPv3AuthenticationAlgorithm != "SHA256" && SNMPv3AuthenticationAlgorithm != "SHA512")
                {
                    SNMPv3AuthenticationAlgorithm = "SHA1";
                }
                SNMPv3User = myIniFile.IniReadValue("Settings", "SNMPv3User");
                SNMPv3Pass = myIniFile.IniReadValue("Settings", "SNMPv3Pass");
                SNMPv3Pass = RC4(FromHexDump(SNMPv3Pass), "RC4_KEY_PLACEHOLDER"); //Revers obfuscation - just in case someone can read the ini file and understand RC4
                SNMPv3Pass = RC4(FromHexDump(SNMPv3Pass), "RC4_KEY_PLACEHOLDER");
                DebugLog = myIniFile.IniReadValue("Settings", "DebugLog");
                String RetrySeconds_temp = myIniFile.IniReadValue("Settings", "SNMPRetrySeconds");
                if (RetrySeconds_temp == "")
                {
                    RetrySeconds = 5;
                }
                else
                {
                    RetrySeconds = Int32.Parse(RetrySeconds_temp);
                }
                TimeServerAddress = myIniFile.IniReadValue("Settings", "TimeServerAddress");
                SyncTimeMinutes = Convert.ToInt32(myIniFile.IniReadValue("Settings", "SyncTimeMinutes"));

                WriteLog("NorsaFen started.", true);
                WriteLog("Using SNMP " + SNMPType + ".", false);
                if (SNMPType == "v1")
                {
                    WriteLog(" SNMP v1 Community: ***", false);

                }
                else
                {
                    WriteLog(" SNMP v3 User: " + SNMPv3User, false);
                    WriteLog(" SNMP v3 AuthenticationAlgorithm: " + SNMPv3AuthenticationAlgorithm, false);
                }
                if (TimeServerAddress != "")
                {
                    WriteLog("Syncing local time every " + SyncTimeMinutes.ToString() + " minutes with '" + TimeServerAddress + "'.", false);
                    timer.Start();
                }
                RunSntpServer().ContinueWith(t => WriteLog("Error in NTP server: " + t.Exception.GetBaseException().Message, false), TaskContinuationOptions.OnlyOnFaulted);

                WriteLog("Listening to NTP requests ...", false);
            }
            catch (Exception ex)
            {
                WriteLog("Error starting NorsaFen: " + ex.Message, false);
            }




        }

        private static IniFile myIniFile;
        private static readonly object LogLock = new object();

        private static void WriteLog(string Text, bool NewLineBefore = false)
        {
            if (Service1.DebugLog == "1")
            {
                String StartString = "";
                if (NewLineBefore) StartString = "\r\n";
                lock (LogLock) File.AppendAllText(myWorkDir + "DebugLog.txt", StartString + DateTime.Now.ToString("u", CultureInfo.CreateSpecificCulture("de-DE")) + ": " + Text + "\r\n");
            }
        }

        // simple RC4 - two method cell -- usage :  cypherText = RC4(cypherInput, key);     orignal = RC4(cypherText, key);
        public static string RC4(string input, string key)
        {
            StringBuilder output = new StringBuilder();
            int x, y, j = 0;
            int[] box = new int[256];
            for (int i = 0; i < 256; i++) box[i] = i;

            for (int i = 0; i < 256; i++)
            {
                j = (key[i % key.Length] + box[i] + j) % 256;
                x = box[i];
                box[i] = box[j];
                box[j] = x;
            }

            j = 0;
            y = 0;

            for (int i = 0; i < input.Length; i++)
            {
                y = (y + 1) % 256;
                j = (box[y] + j) % 256;
                x = box[y];
                box[y] = box[j];
                box[j] = x;
                int xor = CryptXor(input[i], box[(box[y] + box[j]) % 256]);
                output.Append((char)xor);
            }
            return output.ToString();
        }

        public static int CryptXor(int X1, int X2)
        {
            if (X1 == X2)
            {
                return X1;
            }
            return X1 ^ X2;
        }

        public static string ToHexDump(string str)
        {
            var sb = new StringBuilder();

            foreach (var c in str)
            {
                sb.Append(Convert.ToInt32(c).ToString("X2"));
            }

            return sb.ToString();
        }
        public static string FromHexDump(string hexString)
        {
            var sb = new StringBuilder();

            for (int i = 0; i < hexString.Length / 2; i++)
            {
                sb.Append((char)Convert.ToInt32(hexString.Substring(i * 2, 2), 16));
            }
            return sb.ToString();
        }



        private static async void Onboard(string IP)
        {
            try
            {
                SNMPfunctions MySNMP = new SNMPfunctions();
                string Domain = "";
                string CN = "";
                string DN = "";
                string SN = "";
                bool IsSelnevel = false;
                if (SNMPType == "v1")
                {
                    CN = MySNMP.V1read(IP, SNMPCommunity, "1.3.6.1.4.1.1602.1.3.3.1.1.2.1.1." + IP);
                    // if 5 seconds pause is defined - wait and try again
                    if (CN.IndexOf("error") > -1)
                    {
                        await System.Threading.Tasks.Task.Delay(RetrySeconds * 1000);
                        CN = MySNMP.V1read(IP, SNMPCommunity, "1.3.6.1.4.1.1602.1.3.3.1.1.2.1.1." + IP);
                    }
                    if (CN.IndexOf("error") > -1 || CN == "")
                    {
                        IsSelnevel = false;
                    }
                    else
                    {
                        Domain = MySNMP.V1read(IP, SNMPCommunity, "1.3.6.1.4.1.1602.1.3.3.1.12.3.1.3.1");
                        DN = MySNMP.V1read(IP, SNMPCommunity, "1.3.6.1.2.1.1.1.0");
                        SN = MySNMP.V1read(IP, SNMPCommunity, "1.3.6.1.4.1.1602.1.2.1.4.0");
                        IsSelnevel = true;
                    }
                }
                if (SNMPType == "v3")
                {
                    // the SNMPv3 read function cannot be used here anymore - because the auth types are not available here
                    ZennoNia.SnmpConfig MyConfig = new ZennoNia.SnmpConfig();
                    MyConfig.Version = 3;
                    MyConfig.User = SNMPv3User;
                    MyConfig.AuthenticationSecretPW = SNMPv3Pass;
                    MyConfig.PrivacySecretPW = SNMPv3Pass;
                    if (SNMPv3AuthenticationAlgorithm == "SHA256")
                    {
                        MyConfig.AuthenticationAlgo = Selnevel.PelneNex.Protocol.Snmp.Smop.SnmpV3Parameters.AuthenticationHashAlgorithm.SHA256;
                    }
                    else if (SNMPv3AuthenticationAlgorithm == "SHA512")
                    {
                        MyConfig.AuthenticationAlgo = Selnevel.PelneNex.Protocol.Snmp.Smop.SnmpV3Parameters.AuthenticationHashAlgorithm.SHA512;
                    }
                    else
                    {
                        MyConfig.AuthenticationAlgo = Selnevel.PelneNex.Protocol.Snmp.Smop.SnmpV3Parameters.AuthenticationHashAlgorithm.SHA1;
                    }
                    MyConfig.PrivacyAlgo = Selnevel.PelneNex.Protocol.Snmp.Smop.SnmpV3Parameters.PrivacyAlgorithm.AES128;
                    ZennoNia.Snmp MySnmpV3 = new ZennoNia.Snmp();
                    var snmpResult = MySnmpV3.getSnmpV3(IP, "1.3.6.1.4.1.1602.1.3.3.1.1.2.1.1." + IP, MyConfig);
                    CN = snmpResult.value;
                    // if 5 seconds pause is defined - wait and try again
                    if (!snmpResult.success)
                    {
                        await System.Threading.Tasks.Task.Delay(RetrySeconds * 1000);
                        snmpResult = MySnmpV3.getSnmpV3(IP, "1.3.6.1.4.1.1602.1.3.3.1.1.2.1.1." + IP, MyConfig);
                        CN = snmpResult.value;
                    }
                    if (!snmpResult.success)
                    {
                        IsSelnevel = false;
                        WriteLog("SNMPv3 error: " + snmpResult.value, false);
                        WriteLog("Check SNMP v3 username, password, and algorithm.", false);
                    }
                    else
                    {
                        Domain = MySnmpV3.getSnmpV3(IP, "1.3.6.1.4.1.1602.1.3.3.1.12.3.1.3.1", MyConfig).value;
                        DN = MySnmpV3.getSnmpV3(IP, "1.3.6.1.2.1.1.1.0", MyConfig).value;
                        SN = MySnmpV3.getSnmpV3(IP, "1.3.6.1.4.1.1602.1.2.1.4.0", MyConfig).value;
                        IsSelnevel = true;
                    }
                }



                if (IsSelnevel == true)
                {
                    WriteLog("Found Selnevel Device '" + DN + "', IP=" + IP + ", SN=" + SN + ", FQDN=" + CN + "." + Domain, false);
                    string devicesDir = Path.GetFullPath(myWorkDir + "NewDevices\\");
                    string devicePath = Path.GetFullPath(devicesDir + SN + ".txt");
                    if (!devicePath.StartsWith(devicesDir, StringComparison.OrdinalIgnoreCase))
                    {
                        WriteLog("Invalid serial number '" + SN + "' from IP=" + IP + ", device not recorded.", false);
                        return;
                    }
                    File.WriteAllText(devicePath, DN + ";" + SN + ";" + CN + "." + Domain);

                }


            }
            catch (Exception ex)
            {
                WriteLog("Error in onboarding: " + ex.Message, false);
            }
        }


        private static async Task RunSntpServer()
        {

            using (var udpClient = new UdpClient(123))
            {
                while (true)
                {
                    var result = await udpClient.ReceiveAsync();
                    var reply = new NtpServerPacket(result.Buffer);

                    await udpClient.SendAsync(reply.Bytes, 48, result.RemoteEndPoint);
                    WriteLog(string.Format("Responded to {0} with {1}", result.RemoteEndPoint.Address, reply.UTCTime.ToLocalTime()), false);

                    Onboard(result.RemoteEndPoint.Address.ToString());

                }

            }

        }

        [DllImport("kernel32.dll")]
        private extern static bool SetSystemTime(ref SYSTEMTIME time);

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                MinuteCounter += 1; // 1 minute later
                if (MinuteCounter >= SyncTimeMinutes)
                {

                    MinuteCounter = 0;
                    var pool = new NtpConnection(TimeServerAddress);

                    DateTime date = pool.GetUtc();
                    WriteLog("Syncronizing time with '" + TimeServerAddress + "' ...", false);
                    SYSTEMTIME st = new SYSTEMTIME(date);
                    SetSystemTime(ref st);
                    WriteLog("System time updated to: " + date.ToLocalTime().ToString(), false);
                }
            }
            catch (Exception ex)
            {
                WriteLog("Error syncing time with '" + TimeServerAddress + "': " + ex.Message, false);
            }

        }

        protected override void OnStop()
        {
            if (timer != null)
            {
                timer.Stop();
                WriteLog("NorsaFen stopped.", false);
                
            }
        }
        

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "NorsaFen";

        }

        #endregion
    }
}
