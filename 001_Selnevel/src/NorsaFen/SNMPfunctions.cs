/*
 * Reads and writes single OID values on a remote agent through the SnmpSharpNet library, either by
 * SNMP version 1 with a community string or by SNMP version 3 with a user and password. The
 * version 1 methods go through SimpleSnmp. The version 3 methods open a UdpTarget, run discovery,
 * add SHA1 authentication and AES128 privacy to the same parameter object, and then send one
 * request. Failures come back as the strings "error" or "auth-error", or as false, while details
 * go only to the debug output. Nothing is kept between calls, so each call builds its own
 * connection objects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using SnmpSharpNet;

namespace NorsaFen
{
    /// <summary>
    /// Holds no fields, so every method takes the agent address and credentials as arguments.
    /// </summary>
    public class SNMPfunctions
    {
        public SNMPfunctions()
        {

        }
        /// <summary>
        /// Reads one OID with SNMP version 1 and returns its value as text. It returns "error" when
        /// the agent gives no reply, and an empty string if the reply holds no bindings.
        /// </summary>
        public string V1read(string IP, string community, string OID)
        {
            string result = "";
            SimpleSnmp snmpread = new SimpleSnmp(IP, community);
            // Only one OID is requested, so the reply normally holds one binding; a null reply is
            // treated as the agent not answering.
            Dictionary<Oid, AsnType> reply = snmpread.Get(SnmpVersion.Ver1, new string[] { OID });
            if (reply == null)
            {
                // SNMP agent not responding
                return "error";
            }
            else
            {
                foreach (KeyValuePair<Oid, AsnType> pair in reply)
                {
                    // Each pass overwrites result, so if several bindings came back only the last
                    // one's text is returned.
                    result = pair.Value.ToString();
                }
                return result ;
            }
        }
        /// <summary>
        /// Sets one OID with SNMP version 1, always sending the value as an OctetString, so a
        /// number like "5" goes out as text. Returns the reply's value text, or "error" on no reply
        /// or any exception.
        /// </summary>
        public string V1write(string MyValue, string IP, string community, string OID)
        {
            string result = "";
            try
            {
                Pdu pdu = new Pdu();
                Oid myOid = new Oid(OID);
                OctetString MyValue2 = new OctetString(MyValue);
                pdu.VbList.Add(myOid, MyValue2);
                pdu.Type = PduType.Set;
                SimpleSnmp snmpwrite = new SimpleSnmp(IP, community);
                Dictionary<Oid, AsnType> reply = snmpwrite.Set(SnmpVersion.Ver1, pdu);
                if (reply == null)
                {
                    // SNMP agent not responding
                    return "error";
                }
                else
                {
                    foreach (KeyValuePair<Oid, AsnType> pair in reply)
                    {
                        result = pair.Value.ToString();
                    }

                }
                return result;

            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.Print(e.Message);

                // Any exception, whether from building the Oid or from sending, gives the same
                // "error" as a missing reply.
                return "error";
            }
        }

        /// <summary>
        /// Sets one OID on an SNMP version 3 agent with SHA1 authentication and AES128 privacy. The
        /// outcome, whether a report, the bindings or an agent error, is written only to the debug
        /// output.
        /// </summary>
        public bool V3Write(string MyValue, string IP, string User, string Password ,string oid)
        {
            try
            {
                IpAddress agent = new IpAddress(IP);

                // Define agent parameters class
                UdpTarget target = new UdpTarget((IPAddress)agent);

                SecureAgentParameters param = new SecureAgentParameters();

                // Discovery fills param with the agent's engine values that the secured request
                // needs, so it must run before the request. If it fails, the target is closed and
                // nothing is sent.
                if (!target.Discovery(param))
                {
                    System.Diagnostics.Debug.Write("Discovery failed. Unable to continue...");
                    target.Close();
                    return false;
                }

                // Pdu class used for all requests
                Pdu pdu = new Pdu();
                pdu.Type = PduType.Set;

                Oid _myoid = new Oid(oid.ToString());

                int iout = 0;

                // Picks the SNMP type from the text: "42" or "-7" parse as Int32 and are sent as
                // Integer32, while "on" or "3000000000" (beyond Int32) are sent as ASCII
                // OctetString. The parsed iout is not used; Integer32 is built from the original
                // string.
                if (Int32.TryParse(MyValue,out iout) == true)
                {
                    Integer32 MyValue2 = new Integer32(MyValue);
                    pdu.VbList.Add(_myoid, MyValue2);


                }
                else
                {
                    ASCIIEncoding ascii = new ASCIIEncoding();
                    OctetString MyValue2 = new OctetString(ascii.GetBytes(MyValue));
                    pdu.VbList.Add(_myoid, MyValue2);

                }

                // Credentials are added after discovery to the same param object, with Password
                // given as both the authentication and the privacy secret.
                param.authPriv(User, AuthenticationDigests.SHA1, Password, PrivacyProtocols.AES128, Password);


                SnmpV3Packet result;

                try
                {
                    // A throw from Request becomes a null result, so the Close call below still
                    // runs.
                    result = (SnmpV3Packet)target.Request(pdu, param);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.Write(string.Format("Error: {0}", ex.Message));
                    result = null;
                }
                if (result != null)
                {
                    // Check if we received a report.
                    if (result.ScopedPdu.Type == PduType.Report)
                    {
                        System.Diagnostics.Debug.Write("SNMPv3 report:");
                        foreach (Vb v in result.ScopedPdu.VbList)
                        {
                            System.Diagnostics.Debug.Write(v.Oid.ToString() + "\r\n" + SnmpConstants.GetTypeName(v.Value.Type) + "\r\n" + v.Value.ToString());
                        }
                    }
                    else
                    {
                        // Normal SNMP message handling
                        if (result.ScopedPdu.ErrorStatus == 0)
                        {


                            // ErrorStatus 0 means the agent accepted the Set, and the returned
                            // bindings are only logged.
                            foreach (Vb v in result.ScopedPdu.VbList)
                            {
                                System.Diagnostics.Debug.Write("\r\n" + v.Oid.ToString() + "\r\n" + SnmpConstants.GetTypeName(v.Value.Type) + "\r\n" + v.Value.ToString());

                            }

                        }
                        else
                        {
                            // Agent reported an error with the request
                            System.Diagnostics.Debug.Write("SNMPError: \r\n" + SnmpError.ErrorMessage(result.ScopedPdu.ErrorStatus) + "\r\n"
                                + result.ScopedPdu.ErrorStatus.ToString() + "\r\n" + result.ScopedPdu.ErrorIndex.ToString());
                        }
                    }
                }
                target.Close();
                return false;

            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.Print(e.Message);

                return false;
            }
        }


        /// <summary>
        /// Reads one OID from an SNMP version 3 agent, using the same discovery and credential
        /// steps as V3Write. Returns the value text, "error" on discovery failure, an exception or
        /// a no-such-instance value, or "auth-error" when no response arrived.
        /// </summary>
        public string V3Read(string IP, string User, string Password, string oid)
        {
            try
            {

                string result = "";
                IpAddress agent = new IpAddress(IP);

                // Define agent parameters class
                UdpTarget target = new UdpTarget((IPAddress)agent);

                SecureAgentParameters param = new SecureAgentParameters();

                if (!target.Discovery(param))
                {
                    System.Diagnostics.Debug.Write("Discovery failed. Unable to continue...");
                    target.Close();
                    return "error";
                }

                // Pdu class used for all requests
                Pdu pdu = new Pdu();
                pdu.Type = PduType.Get;

                Oid _myoid = new Oid(oid.ToString());

                // Add Oid to variable binding collection
                pdu.VbList.Add(_myoid);
                param.authPriv(User, AuthenticationDigests.SHA1, Password, PrivacyProtocols.AES128, Password);


                SnmpV3Packet response;

                try
                {
                    response = (SnmpV3Packet)target.Request(pdu, param);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.Write(string.Format("Error: {0}", ex.Message));
                    response = null;
                }
                if (response != null)
                {
                    // An unauthenticated response sets "auth-error", but the branches below can
                    // still overwrite it if bindings are returned.
                    if (!response.MsgFlags.Authentication)
                    {
                        result = "auth-error";

                    }

                    // Check if we received a report.
                    if (response.ScopedPdu.Type == PduType.Report)
                    {
                        System.Diagnostics.Debug.Write("SNMPv3 report:");
                        foreach (Vb v in response.ScopedPdu.VbList)
                        {
                            System.Diagnostics.Debug.Write("\r\n" + v.Oid.ToString() + "\r\n" + SnmpConstants.GetTypeName(v.Value.Type) + "\r\n" + v.Value.ToString());

                        }
                    }
                    else
                    {
                        // Normal SNMP message handling

                        if (response.ScopedPdu.ErrorStatus == 0)
                        {
                            foreach (Vb v in response.ScopedPdu.VbList)
                            {

                                // Only one OID is requested, so this normally runs once, and the
                                // last binding's text wins. When ErrorStatus is nonzero, result
                                // keeps its earlier content, either empty or "auth-error".
                                result = v.Value.ToString();

                            }


                        }
                        else
                        {
                            // Agent reported an error with the request
                            System.Diagnostics.Debug.Write("SNMPError: \r\n" + SnmpError.ErrorMessage(response.ScopedPdu.ErrorStatus) + "\r\n"
                            + response.ScopedPdu.ErrorStatus.ToString() + "\r\n" + response.ScopedPdu.ErrorIndex.ToString());
                        }
                    }
                }
                else
                {
                    // A null response, from a timeout or a thrown Request, is reported as
                    // "auth-error" and not as "error".
                    result = "auth-error";

                }

                target.Close();
                // The text of a no-such-instance value is mapped to "error", so callers see the
                // same string for a missing OID as for a failed call.
                if (result == "SNMP No-Such-Instance") result = "error";
                return result ;

            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.Print(e.Message);

                return "error";
            }
        }
    }
}
