using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Selnevel.PelneNex.Protocol.Snmp;
using Selnevel.PelneNex.Protocol.Snmp.Message;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Stream = System.IO.Stream;
using Selnevel.PelneNex.Protocol.Snmp.Smop;


namespace ZennoNia
{
    /// <summary>
    /// OIDs for device settings. The 1.3.6.1.4.1.1602 entries are enterprise-specific. Model and
    /// Gateway use standard MIB-II objects.
    /// </summary>
    class MyOids
    {
        /// <summary>
        /// sysDescr from MIB-II, read as the model string.
        /// </summary>
        public static string Model = "1.3.6.1.2.1.1.1.0"; 
        public static string Serial = "1.3.6.1.4.1.1602.1.2.1.4.0";
        public static string Firmware = "1.3.6.1.4.1.1602.1.1.1.4.0";
        public static string Hostname = "1.3.6.1.4.1.1602.1.3.3.1.1.5.1.2.1";
        public static string Domain = "1.3.6.1.4.1.1602.1.3.3.1.12.3.1.3.1";  
        public static string IP = "1.3.6.1.4.1.1602.1.3.3.1.2.1.1.2.1";
        public static string Subnetmask = "1.3.6.1.4.1.1602.1.3.3.1.2.1.1.3.1";
        public static string Gateway = "1.3.6.1.2.1.4.21.1.7.0.0.0.0";
        public static string DNS1 = "1.3.6.1.4.1.1602.1.3.3.1.12.2.1.3.1";
        public static string DNS2 = "1.3.6.1.4.1.1602.1.3.3.1.12.2.1.3.2";
        public static string DHCP = "1.3.6.1.4.1.1602.1.3.3.1.10.1.1.1.1";
        public static string AutoIP = "1.3.6.1.4.1.1602.1.3.3.1.17.1.1.10.1";
        public static string SysMgrName = "1.3.6.1.4.1.1602.1.2.2.1.0";

    }
    public class SnmpRequest
    {
        public string oid { get; set; }
        public string community { get; set; }
        public string value { get; set; }
        public SnmpRequest(string oid, string community, string value)
        {
            this.oid = oid;
            this.community = community;
            this.value = value;
        }
        /// <summary>
        /// Read form: value stays null.
        /// </summary>
        public SnmpRequest(string oid, string community)
        {
            this.oid = oid;
            this.community = community;
        }
    }
    /// <summary>
    /// getSnmpV3 uses User, both algorithms and both secrets. Version and Community are not read
    /// there.
    /// </summary>
    public class SnmpConfig
    {

        public int Version { get; set; }
        public string Community { get; set; }
        public string User { get; set; }
        public SnmpV3Parameters.PrivacyAlgorithm PrivacyAlgo { get; set; }
        public SnmpV3Parameters.AuthenticationHashAlgorithm AuthenticationAlgo { get; set; }
        public string AuthenticationSecretPW;
        public string PrivacySecretPW;




    }
    public class Snmp
    {
        public class SnmpResult
        {
            public bool success;
            public string value;
            public string snmpVersion;
            public string errorDetail;
        }
        /// <summary>
        /// One v3 Get for one OID. Returns the first binding whose type is handled. Unhandled types
        /// fall through to "Error". On failure the message is in value, and errorDetail and
        /// snmpVersion are never set.
        /// </summary>
        public Snmp.SnmpResult getSnmpV3(string address, string oid, SnmpConfig snmpConfig)
        {
            try
            {
                IPAddress ipaddress;

                // Host names resolve through DNS and take the first address. A lookup failure
                // lands in the catch.
                if (!IPAddress.TryParse(address, out ipaddress)) ipaddress = Dns.GetHostEntry(address).AddressList[0];

                SnmpV3Parameters parameters = new SnmpV3Parameters();
                SnmpV3Preferences preferences = new SnmpV3Preferences();
                parameters.SetPrivacyAlgorithm(snmpConfig.PrivacyAlgo);
                parameters.SetAuthenticationHashAlgorithm(snmpConfig.AuthenticationAlgo);
                parameters.SetUserName(snmpConfig.User);
                parameters.SetAuthenticalPassword(snmpConfig.AuthenticationSecretPW);
                parameters.SetPrivacyPassword(snmpConfig.PrivacySecretPW);
                parameters.Timeout = 3000;
                parameters.SetContextName("");
                SnmpV3UsmCommonParameters receivedUsmParameters;
                // 3000 ms timeout and 0 retries. The discovered engine ID must be placed in
                // preferences before the requester is built.
                bool result = SnmpV3Usm.EngineIdDiscovery_Unicast(ipaddress, 3000, 0, out receivedUsmParameters);
                if (!result)
                {
                    return new SnmpResult() { success = false, value = address + ": SNMPv3 Discovery failed. Unable to continue..." };

                }
                preferences.EngineID = receivedUsmParameters.EngineId;

                SnmpV3Requester requester = new SnmpV3Requester(parameters, preferences);
                string[] oids = new string[] { oid };
                AbstractVarBind[] responses = requester.Get(ipaddress, oids);
                foreach (var response in responses)
                {
                    string typeName = response.GetType().Name;
                    System.Console.WriteLine(typeName + " / " + string.Join(".", response.Oid.Select(p => p.ToString()).ToArray()));
                    switch (typeName)
                    {
                        case "OctetString":
                            string s = Encoding.UTF8.GetString((byte[])response.ValueObject);
                            // Interface 1's physical address is shown as hex, for example bytes 00
                            // 1A 2B become "001A2B".
                            if (oid == "1.3.6.1.2.1.2.2.1.6.1")
                            {
                                 s = string.Concat(Array.ConvertAll((byte[])response.ValueObject, x => x.ToString("X2")));
                            }
                
                            return new SnmpResult() { success = true, value = s};
                        case "IpAddress":
                            IPAddress ip = new IPAddress((byte[])response.ValueObject);
                            System.Console.WriteLine(ip.ToString());
                            return new SnmpResult() { success = true, value = ip.ToString() };
                        case "TimeTicks":
                            // TimeTicks count hundredths of a second: 360000 becomes 3600 s, shown
                            // as "01:00:00". The largest uint divided by 100 still fits in int.
                            uint t = (uint)response.ValueObject;
                            TimeSpan upTime = new TimeSpan(0, 0, (int)(t / 100));
                            System.Console.WriteLine(new System.TimeSpan(0, 0, (int)(t / 100)));
                            return new SnmpResult() { success = true, value = upTime.ToString() };
                        case "Integer":
                           case "Gauge32":
                        case "EndOfMibView":
                           case "Counter32":
                        case "Counter64":
                            string szRet = response.ValueObject.ToString();
                            return new SnmpResult() { success = true, value = szRet };
                    }
                }
            }
            catch (Exception ex)
            {
                return new SnmpResult() { success = false, value = address + ": SNMPv3 failed." + ex.Message };
            }



            return new SnmpResult() { success = false, value = "Error" };
        }
    }
}
