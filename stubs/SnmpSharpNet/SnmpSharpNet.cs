// Stands in for SnmpSharpNet (the outside SNMP library of NorsaFen's SNMPfunctions.cs): only the members SNMPfunctions calls, carried out by the Selnevel SNMP library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Selnevel.PelneNex.Protocol.Snmp;
using Selnevel.PelneNex.Protocol.Snmp.Smop;

namespace SnmpSharpNet
{
    public enum SnmpVersion { Ver1 = 0 }

    public enum PduType { Get = 0xA0, Response = 0xA2, Set = 0xA3, Report = 0xA8 }

    public enum AuthenticationDigests { SHA1 }

    public enum PrivacyProtocols { AES128 }

    /// <summary>A value with its SNMP type tag; ToString gives the value as text.</summary>
    public class AsnType
    {
        internal readonly byte[] data;
        private readonly string text;

        public byte Type { get; private set; }

        internal AsnType(byte type, byte[] data, string text)
        {
            Type = type;
            this.data = data;
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }

        internal static AsnType From(ResponseOid response)
        {
            switch (response.Type)
            {
                case 0x02: return new Integer32((int)response.GetValue());
                case 0x04: return new OctetString(response.Data);
                case 0x40: return new IpAddress(new IPAddress(response.Data));
                case 0x43:
                    uint ticks = 0;
                    foreach (byte b in response.Data) ticks = (ticks << 8) | b;
                    return new AsnType(0x43, response.Data, ticks.ToString());
                case 0x80: return new AsnType(0x80, response.Data, "SNMP No-Such-Object");
                case 0x81: return new AsnType(0x81, response.Data, "SNMP No-Such-Instance");
                case 0x82: return new AsnType(0x82, response.Data, "SNMP End-of-MIB-View");
                default: return new AsnType((byte)response.Type, response.Data, response.GetValueAsString());
            }
        }
    }

    public class OctetString : AsnType
    {
        public OctetString(string value) : this(Encoding.UTF8.GetBytes(value)) { }

        public OctetString(byte[] value) : base(0x04, value, Encoding.UTF8.GetString(value)) { }
    }

    public class Integer32 : AsnType
    {
        public Integer32(string value) : this(int.Parse(value)) { }

        // The library reads a set's INTEGER data with BitConverter.ToInt32.
        internal Integer32(int value) : base(0x02, BitConverter.GetBytes(value), value.ToString()) { }
    }

    public class IpAddress : AsnType
    {
        public IpAddress(string address) : this(IPAddress.Parse(address)) { }

        internal IpAddress(IPAddress address) : base(0x40, address.GetAddressBytes(), address.ToString()) { }

        public static explicit operator IPAddress(IpAddress address)
        {
            return new IPAddress(address.data);
        }
    }

    /// <summary>
    /// Keeps the text as given without parsing it, and does not override Equals, so two Oids with
    /// the same text are different dictionary keys. The library's Oid compares by value.
    /// </summary>
    public class Oid
    {
        private readonly string oid;

        public Oid(string oid)
        {
            this.oid = oid;
        }

        public override string ToString()
        {
            return oid;
        }
    }

    public class Vb
    {
        public Oid Oid { get; private set; }
        public AsnType Value { get; private set; }

        internal Vb(Oid oid, AsnType value)
        {
            Oid = oid;
            Value = value;
        }
    }

    public class VbList : IEnumerable<Vb>
    {
        private readonly List<Vb> list = new List<Vb>();

        /// <summary>Adds the OID with a Null value, as a Get sends it.</summary>
        public void Add(Oid oid)
        {
            list.Add(new Vb(oid, new AsnType(0x05, new byte[0], "Null")));
        }

        public void Add(Oid oid, AsnType value)
        {
            list.Add(new Vb(oid, value));
        }

        public IEnumerator<Vb> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class Pdu
    {
        public PduType Type { get; set; }
        public VbList VbList { get; private set; }
        public int ErrorStatus { get; internal set; }
        public int ErrorIndex { get; internal set; }

        public Pdu()
        {
            Type = PduType.Get;
            VbList = new VbList();
        }

        /// <summary>
        /// Sends each binding of a Get or Set as its own request. The first binding the agent
        /// refuses sets ErrorStatus and ErrorIndex (1-based) and is returned as sent. No answer
        /// throws TimeoutException.
        /// </summary>
        internal ScopedPdu Exchange(SnmpRequester requester, IPAddress agent)
        {
            // The library puts all bindings into one request instead.
            ScopedPdu reply = new ScopedPdu();
            reply.Type = PduType.Response;
            int index = 0;
            foreach (Vb vb in VbList)
            {
                index++;
                SmopResponse status = new SmopResponse();
                ResponseOid response = Type == PduType.Set
                    ? requester.SetOne(agent, vb.Oid.ToString(), "", vb.Value.Type, vb.Value.data, ref status)
                    : requester.GetOne(agent, vb.Oid.ToString(), "");
                if (response.Status != SmopResponse.ErrorStatus.NoError)
                {
                    if (reply.ErrorStatus == 0)
                    {
                        reply.ErrorStatus = (int)response.Status;
                        reply.ErrorIndex = index;
                    }
                    reply.VbList.Add(vb.Oid, vb.Value);
                }
                else
                {
                    reply.VbList.Add(vb.Oid, AsnType.From(response));
                }
            }
            return reply;
        }
    }

    public class ScopedPdu : Pdu
    {
    }

    public class MsgFlags
    {
        public bool Authentication { get; internal set; }
    }

    public class SnmpV3Packet
    {
        public ScopedPdu ScopedPdu { get; internal set; }
        public MsgFlags MsgFlags { get; internal set; }
    }

    public static class SnmpConstants
    {
        public static string GetTypeName(byte type)
        {
            switch (type)
            {
                case 0x02: return "Integer32";
                case 0x04: return "OctetString";
                case 0x05: return "Null";
                case 0x06: return "ObjectId";
                case 0x40: return "IPAddress";
                case 0x41: return "Counter32";
                case 0x42: return "Gauge32";
                case 0x43: return "TimeTicks";
                case 0x44: return "Opaque";
                case 0x46: return "Counter64";
                case 0x80: return "NoSuchObject";
                case 0x81: return "NoSuchInstance";
                case 0x82: return "EndOfMibView";
                default: return "Unknown";
            }
        }
    }

    public static class SnmpError
    {
        public static string ErrorMessage(int errorStatus)
        {
            return Enum.IsDefined(typeof(SmopResponse.ErrorStatus), errorStatus)
                ? ((SmopResponse.ErrorStatus)errorStatus).ToString()
                : "Unknown error " + errorStatus;
        }
    }

    /// <summary>v1 Get and Set on one agent with one community.</summary>
    public class SimpleSnmp
    {
        private readonly IPAddress peer;
        private readonly SnmpV1Parameters parameters = new SnmpV1Parameters();

        public SimpleSnmp(string peerName, string community)
        {
            peer = IPAddress.Parse(peerName);
            parameters.AddCommunityNames(community);
            parameters.Timeout = 2000;
            parameters.Retries = 1;
        }

        /// <summary>Null when the agent does not answer or refuses a binding.</summary>
        public Dictionary<Oid, AsnType> Get(SnmpVersion version, string[] oids)
        {
            // The version argument is ignored here and v1 is always used, whereas the library
            // sends in the version it is given.
            Pdu pdu = new Pdu();
            foreach (string oid in oids)
            {
                pdu.VbList.Add(new Oid(oid));
            }
            return Send(pdu);
        }

        /// <summary>Null when the agent does not answer or refuses a binding.</summary>
        public Dictionary<Oid, AsnType> Set(SnmpVersion version, Pdu pdu)
        {
            return Send(pdu);
        }

        private Dictionary<Oid, AsnType> Send(Pdu pdu)
        {
            ScopedPdu reply;
            try
            {
                reply = pdu.Exchange(new SnmpV1Requester(parameters, null), peer);
            }
            catch (TimeoutException)
            {
                return null;
            }
            if (reply.ErrorStatus != 0)
            {
                return null;
            }
            Dictionary<Oid, AsnType> result = new Dictionary<Oid, AsnType>();
            foreach (Vb vb in reply.VbList)
            {
                result.Add(vb.Oid, vb.Value);
            }
            return result;
        }
    }

    /// <summary>The v3 user and keys, and the agent's engine ID once Discovery has run.</summary>
    public class SecureAgentParameters
    {
        internal byte[] EngineId;
        internal string User;
        internal AuthenticationDigests Authentication;
        internal string AuthenticationSecret;
        internal PrivacyProtocols Privacy;
        internal string PrivacySecret;

        public void authPriv(string securityName, AuthenticationDigests authDigest, string authSecret, PrivacyProtocols privProtocol, string privSecret)
        {
            User = securityName;
            Authentication = authDigest;
            AuthenticationSecret = authSecret;
            Privacy = privProtocol;
            PrivacySecret = privSecret;
        }
    }

    /// <summary>An SNMPv3 agent on UDP port 161.</summary>
    public class UdpTarget
    {
        private readonly IPAddress agent;
        private const int Timeout = 2000;
        private const int Retry = 1;

        public UdpTarget(IPAddress peer)
        {
            agent = peer;
        }

        /// <summary>Asks the agent for its engine ID and keeps it in param.</summary>
        public bool Discovery(SecureAgentParameters param)
        {
            SnmpV3UsmCommonParameters common;
            if (!SnmpV3Usm.EngineIdDiscovery_Unicast(agent, Timeout, Retry, out common))
            {
                return false;
            }
            param.EngineId = common.EngineId;
            return true;
        }

        /// <summary>
        /// Sends the Get or Set authPriv. The reply has passed the user's authentication. No
        /// answer, or one that fails authentication, throws TimeoutException.
        /// </summary>
        public SnmpV3Packet Request(Pdu pdu, SecureAgentParameters param)
        {
            // The digest and privacy protocol stored by authPriv are not read here; SHA1 and
            // AES128 are always set, where the library uses the stored ones.
            SnmpV3Parameters parameters = new SnmpV3Parameters();
            parameters.SetUserName(param.User);
            parameters.SetAuthenticationHashAlgorithm(SnmpV3Parameters.AuthenticationHashAlgorithm.SHA1);
            parameters.SetAuthenticalPassword(param.AuthenticationSecret);
            parameters.SetPrivacyAlgorithm(SnmpV3Parameters.PrivacyAlgorithm.AES128);
            parameters.SetPrivacyPassword(param.PrivacySecret);
            parameters.SetContextName("");
            parameters.Timeout = Timeout;
            parameters.Retries = Retry;
            SnmpV3Preferences preferences = new SnmpV3Preferences();
            preferences.EngineID = param.EngineId;

            SnmpV3Packet packet = new SnmpV3Packet();
            packet.ScopedPdu = pdu.Exchange(new SnmpV3Requester(parameters, preferences), agent);
            // Always true here, while the library's packet reports the flag carried in the reply.
            packet.MsgFlags = new MsgFlags { Authentication = true };
            return packet;
        }

        /// <summary>
        /// Does nothing here; the library's Close releases the target's UDP socket.
        /// </summary>
        public void Close()
        {
        }
    }
}
