using System;
using System.Collections.Generic;
using SnmpSharpNet;
using System.Net;
using System.Text;

using System.Diagnostics;

namespace NorsaFen
{
    using System.Security.AccessControl;

    public class SNMPfunctions
    {

        public SNMPfunctions()
        {
        }

        public string V1read(string IP, string community, string OID)
        {
            string SNMPResult = "";
            SimpleSnmp snmp = new SimpleSnmp(IP, community);
            Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new[] { OID });


            if (result == null)
            {
                return "error";
            }
            else
            {
                foreach (var kvp in result.Values)
                {
                    SNMPResult = kvp.ToString();
                }
                return SNMPResult;
            }
        }
        public string V1write(string MyValue, string IP, string community, string OID)
        {
            string SNMPResult = "";
            try
            {
                Pdu pdu = new Pdu();

                Oid oid = new Oid(OID);
                OctetString pval = new OctetString(MyValue);
                pdu.VbList.Add(oid, pval);
                pdu.Type = PduType.Set;


                SimpleSnmp snmp = new SimpleSnmp(IP, community);
                Dictionary<Oid, AsnType> result = snmp.Set(SnmpVersion.Ver1, pdu);
                if (result == null)
                {
                    return "error";
                }
                else
                {
                    foreach (var kvp in result.Values)
                    {
                        SNMPResult = kvp.ToString();
                    }
                    return SNMPResult;
                }

            }
            catch (Exception ex)
            {
                Debug.Print(ex.Message);
                return "error";
            }
        }

        public bool V3Write(string MyValue, string IP, string User, string Password, string oid)
        {
            try
            {
                var ipAddress = new IpAddress(IP);
                // Create target SNMP agent object group. 
                var target = new UdpTarget((IPAddress)ipAddress);

                SecureAgentParameters param = new SecureAgentParameters();
                //Perform SNMP v3 discovery procedure(and report PDU)
                if (!target.Discovery(param))
                {
                    Debug.Write("Discovery failed. Unable to continue...");
                    target.Close();
                    return false;
                }

                var pdu = new Pdu();
                pdu.Type = PduType.Set;

                // Note: OID has to end with .0 for scalar objects. Otherwise it will not be found.
                var vb = new Oid(oid);
                int val = 0;
                Boolean IntValue = int.TryParse(MyValue, out val);

                if (IntValue)
                {
                    Integer32 v = new Integer32(MyValue);
                    pdu.VbList.Add(vb, v);
                }
                else
                {
                    ASCIIEncoding asen = new ASCIIEncoding();
                    OctetString tvb = new OctetString(asen.GetBytes(MyValue));
                    pdu.VbList.Add(vb, tvb);
                }




                // Set SNMPv3 security parameters
                param.authPriv(User, AuthenticationDigests.SHA1, Password, PrivacyProtocols.AES128, Password);

                // SNMP v3 message
                SnmpV3Packet result;
                try
                {
                    result = (SnmpV3Packet)target.Request(pdu, param);
                }
                catch (Exception ex)
                {
                    Debug.Write("Error: {0}", ex.Message);
                    result = null;
                }
                if (result != null)
                {
                    // If result PDU type is REPORT, this is SNMP engine boots or time counter update on next request invoke.
                    if (result.ScopedPdu.Type == PduType.Report)
                    {
                        Debug.Write("SNMPv3 report:");

                        foreach (var v in result.ScopedPdu.VbList)
                        {
                            Debug.Write(v.Oid.ToString()
                                + "\r\n" + SnmpConstants.GetTypeName(v.Value.Type)
                                + "\r\n" + v.Value.ToString());
                        }

                    }
                    else
                    {
                        if (result.ScopedPdu.ErrorStatus == 0)
                        {


                            foreach (Vb v in result.ScopedPdu.VbList)
                            {
                                Debug.Write("\r\n" + v.Oid.ToString()
                                    + "\r\n" + SnmpConstants.GetTypeName(v.Value.Type)
                                    + "\r\n" + v.Value.ToString());
                            }

                        }
                        else
                        {
                            Debug.Write("SNMPError: " + "\r\n" + SnmpError.ErrorMessage(result.ScopedPdu.ErrorStatus)
                                + "\r\n" + result.ScopedPdu.ErrorStatus.ToString() + "\r\n"
                                + result.ScopedPdu.ErrorIndex.ToString());

                        }



                    }
                }






                // Close UDP connection
                target.Close();

                return false;

            }
            catch (Exception ex)
            {
                Debug.Print(ex.Message);
                return false;
            }
        }

        public string V3Read(string IP, string User, string Password, string oid)
        {

            try
            {
                string SNMPResult = "";

                var ipAddress = new IpAddress(IP);
                // Create target SNMP agent object group. 
                var target = new UdpTarget((IPAddress)ipAddress);

                SecureAgentParameters param = new SecureAgentParameters();
                //Perform SNMP v3 discovery procedure(and report PDU)
                if (!target.Discovery(param))
                {
                    Debug.Write("Discovery failed. Unable to continue...");
                    target.Close();
                    return "error";
                }

                var pdu = new Pdu();
                pdu.Type = PduType.Get;


                var vb = new Oid(oid);
                pdu.VbList.Add(vb);

                // Set SNMPv3 security parameters
                param.authPriv(User, AuthenticationDigests.SHA1, Password, PrivacyProtocols.AES128, Password);

                // SNMP v3 message
                SnmpV3Packet result;
                try
                {
                    result = (SnmpV3Packet)target.Request(pdu, param);
                }
                catch (Exception ex)
                {
                    Debug.Write("Error: {0}", ex.Message);
                    result = null;
                }
                if (result != null)
                {
                    if (!result.MsgFlags.Authentication)
                    {
                        SNMPResult = "auth-error";
                    }
                    // If result PDU type is REPORT, this is SNMP engine boots or time counter update on next request invoke.
                    if (result.ScopedPdu.Type == PduType.Report)
                    {
                        Debug.Write("SNMPv3 report:");

                        foreach (var v in result.ScopedPdu.VbList)
                        {
                            Debug.Write("\r\n" + v.Oid.ToString()
                                                + "\r\n" + SnmpConstants.GetTypeName(v.Value.Type)
                                                + "\r\n" + v.Value.ToString());
                        }

                    }
                    else
                    {
                        if (result.ScopedPdu.ErrorStatus == 0)
                        {
                            foreach (Vb v in result.ScopedPdu.VbList)
                            {
                                SNMPResult = v.Value.ToString();
                            }

                        }
                        else
                        {
                            Debug.Write("SNMPError: \r\n" + SnmpError.ErrorMessage(result.ScopedPdu.ErrorStatus)
                                                    + "\r\n" + result.ScopedPdu.ErrorStatus.ToString() + "\r\n"
                                                    + result.ScopedPdu.ErrorIndex.ToString());
                        }
                        
                    }
                }
                else
                {
                    SNMPResult = "auth-error";


                }
                // Close UDP connection
                target.Close();
                if (SNMPResult == "SNMP No-Such-Instance") SNMPResult = "error";
                return SNMPResult;
            }
            catch (Exception ex)
            {
                Debug.Print(ex.Message);
                return "error";
            }
        }


    }

}
