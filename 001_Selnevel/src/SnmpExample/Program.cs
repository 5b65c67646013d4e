/*
 * A command-line SNMP demo that prints each value it reads to the console. The host name is
 * resolved first. SNMPv1 uses the given community, or "public" when none is given. The SNMPv3 step
 * runs only after the v1 steps. Exit code 2 means too few arguments, 1 means the v1 get was not
 * answered, and 0 means the run completed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Selnevel.PelneNex.Protocol.Snmp;
using Selnevel.PelneNex.Protocol.Snmp.Smop;

namespace SnmpExample
{
    /// <summary>
    /// Usage: SnmpExample.exe host [community] [v3user] [v3password]
    /// Reads sysDescr.0 and walks the system group with SNMPv1, then reads sysDescr.0 with
    /// SNMPv3 (SHA1 / AES128, the password serving for authentication and privacy).
    /// </summary>
    public static class Program
    {
        private const string SysDescr = "1.3.6.1.2.1.1.1.0";
        private const string SystemGroup = "1.3.6.1.2.1.1";

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: SnmpExample.exe host [community] [v3user] [v3password]");
                return 2;
            }
            // Only the first address the resolver returns is used, and a name that does not
            // resolve throws here instead of giving an exit code.
            IPAddress host = Dns.GetHostAddresses(args[0])[0];
            string community = args.Length > 1 ? args[1] : "public";

            var v1 = new SnmpV1(Encoding.ASCII, community);
            SnmpGetResponse response;
            // A false result ends the run before the walk, so the walk is only tried against a
            // host that answered the get.
            if (!v1.GetRequest(host, new List<string> { SysDescr }, 3000, 1, out response))
            {
                Console.Error.WriteLine("v1 get: no answer");
                return 1;
            }
            Console.WriteLine("v1 get  " + response.VarBindList[0].OidString + " = " + response.VarBindList[0].VarBindToString(Encoding.UTF8));

            v1.Walk(host, SystemGroup, 3000, 1, out response);
            foreach (SnmpVarBind varBind in response.VarBindList)
            {
                Console.WriteLine("v1 walk " + varBind.OidString + " = " + varBind.VarBindToString(Encoding.UTF8));
            }

            // Four arguments are needed (host, community, user and password), so v3 credentials
            // can only be given after naming a community.
            if (args.Length > 3)
            {
                var parameters = new SnmpV3Parameters()
                    .WithUserName(args[2])
                    .WithAuthenticationHashAlgorithm(SnmpV3Parameters.AuthenticationHashAlgorithm.SHA1)
                    .WithAuthenticalPassword(args[3])
                    .WithPrivacyAlgorithm(SnmpV3Parameters.PrivacyAlgorithm.AES128)
                    .WithPrivacyPassword(args[3])
                    .WithContextName("");
                var requester = parameters.CreateRequester(new SnmpV3Preferences());
                ResponseOid value = requester.GetOne(host, SysDescr, "sysDescr");
                Console.WriteLine("v3 get  " + value);
            }
            return 0;
        }
    }
}
