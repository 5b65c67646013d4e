#define MULTICLIENTMTMODE

using System;
using System.Collections.Generic;
using System.Net;


using Selnevel.PelneNex.Protocol.Snmp.Message;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Message.Security;


namespace Selnevel.PelneNex.Protocol.Snmp
{
	/// <summary>
	/// USM(User-based Security Model)
	/// </summary>
	public class SnmpV3Usm : AbstractSnmp
	{
		private static int m_msgIdLowerCounter = 0;
		private static object sync = new object();

		private byte[] m_username;
		private int m_msgMaxSize;
		private Message.Constants.MsgFlags m_msgFlags;

		private SnmpV3UserBasedSecurityModel.AuthenticationHashAlgorithm m_authenticationAlgorithm;
		private byte[] m_authenticationPassword;
		private SnmpV3UserBasedSecurityModel.PrivacyAlgorithm m_privacyAlgorithm;
		private byte[] m_privacyPassword;

		private byte[] m_contextName;

        /// <summary>
        /// Same msgFlags as m_msgFlags but with the reportable flag set
        /// </summary>
        private Message.Constants.MsgFlags m_msgFlagsSync
        {
            // ORs in the reportable bit so a synchronization request always asks the agent for a
            // report, even when the instance was built as non-reportable.
            get { return this.m_msgFlags | Message.Constants.MsgFlags.ReportableNoAuthNoPriv; }
        }

        private const Int32 MSGID_FOR_ENGINEID_DISCOVERY = 0;

        /// <summary>
        /// Constructor (No auth no priv.)
        /// 
        /// </summary>
        /// <param name="i_username">username(byte length should be under 32 bytes.)</param>
        /// <param name="i_contextName">contextName of SnmpV3 message(byte length should be under 32 bytes, typically empty.)</param>
        /// <param name="i_isReportable">Response from the target device shall be sent back(yes:true/no:false)</param>
        public SnmpV3Usm(byte[] i_username, byte[] i_contextName, bool i_isReportable)
            : this(Constants.DEFAULT_MSG_MAX_SIZE,
                (i_isReportable) ? Constants.MsgFlags.ReportableNoAuthNoPriv : Constants.MsgFlags.NoReportableNoAuthNoPriv,
                i_username,
                Constants.AuthenticationHashAlgorithm.MD5, null,
                Constants.PrivacyAlgorithm.DES, null, i_contextName)
        {
        }

        /// <summary>
        /// Constructor
        /// HMAC rfc3414
        /// AES rfc3826
        /// </summary>
        /// <param name="i_msgMaxSize">max size of a SNMP message.</param>
        /// <param name="i_msgFlags">reportable / authentication / privacy</param>
        /// <param name="i_username">username(byte length should be under 32 bytes.)</param>
        /// <param name="i_authenticationAlgorithm">type of authentication protocol.</param>
        /// <param name="i_authenticationPassword">auth password for decrypting the message.</param>
        /// <param name="i_privacyAlgorithm">type of privacy protocol.</param>
        /// <param name="i_privacyPassword">privacy password for decrypting the message.</param>
        /// <param name="i_contextName">context name(byte length should be under 32 bytes.)</param>
        public SnmpV3Usm(int i_msgMaxSize,
            Constants.MsgFlags i_msgFlags,
            byte[] i_username,
            Constants.AuthenticationHashAlgorithm i_authenticationAlgorithm,
            byte[] i_authenticationPassword,
            Constants.PrivacyAlgorithm i_privacyAlgorithm,
            byte[] i_privacyPassword,
            byte[] i_contextName)
        {
            //Username is required
            if (i_username == null)
            {
                throw new System.ArgumentNullException();
            }

            //ContextName is required
            if (i_contextName == null)
            {
                throw new System.ArgumentNullException();
            }

            //Authentication flag is set, so an auth passwd is required.
            if ((((int)i_msgFlags & 0x01) == 1) && (i_authenticationPassword == null))
            {
                throw new System.ArgumentNullException();
            }

            //Privacy flag is set, so a priv passwd is required.
            if ((((int)i_msgFlags & 0x02) == 0x02) && (i_privacyPassword == null))
            {
                throw new System.ArgumentNullException();
            }

            // Any size below 484 is raised to 484, so 100 becomes 484 and 1500 stays 1500.
            this.m_msgMaxSize = (i_msgMaxSize < 484) ? 484 : i_msgMaxSize;
            this.m_msgFlags = (Message.Constants.MsgFlags)i_msgFlags;
            // Byte arrays are cloned here, so later changes by the caller to its buffers do not
            // alter this instance.
            this.m_username = (byte[])i_username.Clone();
            this.m_authenticationAlgorithm = (SnmpV3UserBasedSecurityModel.AuthenticationHashAlgorithm)i_authenticationAlgorithm;
            if (i_authenticationPassword != null)
            {
                this.m_authenticationPassword = (byte[])i_authenticationPassword.Clone();
            }
            else
            {
                this.m_authenticationPassword = null;
            }
            this.m_privacyAlgorithm = (SnmpV3UserBasedSecurityModel.PrivacyAlgorithm)i_privacyAlgorithm;
            if (i_privacyPassword != null)
            {
                this.m_privacyPassword = (byte[])i_privacyPassword.Clone();
            }
            else
            {
                this.m_privacyPassword = null;
            }
            this.m_contextName = (byte[])i_contextName.Clone();
        }

		/// <summary>
		/// EngineID discovery for unicast.
		/// </summary>
		/// <param name="i_targetIp">Target IP address to be queried.</param>
		/// <param name="i_timeoutMillisec">Waiting time until processing is terminated when no response comes back.(Unit:milliseconds.)</param>
		/// <param name="i_maxRetry">If response not received in "i_timeoutMillisec" time, send again. Retry number should be entered.</param>
		/// <param name="o_v3CommonParams">EngineID, EngineBoots and EngineTime are storted in this instance.</param>
		/// <returns>true on success, false on failure.</returns>
		public static bool EngineIdDiscovery_Unicast(IPAddress i_targetIp, int i_timeoutMillisec, int i_maxRetry, out SnmpV3UsmCommonParameters o_v3CommonParams)
		{
			SnmpV3UserBasedSecurityModel usmParams;
			// Discovery uses a probe with no user and no engine id. The agent is expected to
			// answer with a report that carries its authoritative engine id.
			usmParams = SnmpV3UserBasedSecurityModel.GetProveInstance();

			SnmpV3PlainFormatMessage plainMsg = new SnmpV3PlainFormatMessage(
                createMsgId(MSGID_FOR_ENGINEID_DISCOVERY), Constants.DEFAULT_MSG_MAX_SIZE,
                Message.Constants.MsgFlags.ReportableNoAuthNoPriv, Message.Constants.SecurityModel.UserbaseSecurityModel, usmParams.SecurityParameters, new byte[0], new byte[0]);

			GetRequest getData = new GetRequest();
			plainMsg.RegisterPdu(getData);

			SnmpV3CommunicationFormatMessage fMsg = usmParams.ConvertFormat(plainMsg);

			// A throwaway instance with an empty user and empty context, reportable, exists only
			// to reach the instance send method.
			SnmpV3Usm v3Usm = new SnmpV3Usm(new byte[0] {}, new byte[0] {}, true);
			ISnmpMessage inMsg = v3Usm.sendUnicast(i_targetIp, fMsg, i_timeoutMillisec, i_maxRetry);

			// A timeout after all retries and a non-v3 reply both yield false with a
			// default-constructed parameter object, never null.
			if (inMsg == null)
			{
				o_v3CommonParams = new SnmpV3UsmCommonParameters();
				return false;
			}

			SnmpV3CommunicationFormatMessage v3In = inMsg as SnmpV3CommunicationFormatMessage;
			if (v3In == null)
			{
				o_v3CommonParams = new SnmpV3UsmCommonParameters();
				return false;
			}

			SnmpV3UserBasedSecurityModel recvUsm = new SnmpV3UserBasedSecurityModel(v3In.SecurityParameters);
			// Only the engine id is kept. Boots and time must come from a later synchronization.
			o_v3CommonParams = new SnmpV3UsmCommonParameters(recvUsm.MsgAuthoritativeEngineId);
			return true;
		}

        /// <summary>
        /// EngineID discovery with broadcast. In this case, two or more EngineIDs can be received.
        /// </summary>
        /// <param name="i_targetIp">Limited Broadcast("255.255.255.255" or "IPAddress.Broadcast") or Directed Broadcast("XXX.XXX.XXX.255")</param>
        /// <param name="i_timeoutMillisec">Waiting time until processing is terminated when no response comes back.(Unit:milliseconds.)</param>
        /// <param name="i_maxRetry">If response not received in "i_timeoutMillisec" time, send again. Retry number should be entered.</param>
        /// <param name="o_v3CommonParamsKeyValuePairList">This list stores set of target IP address and EngineID</param>
        /// <returns>true on success, false on failure.</returns>
        public static bool EngineIdDiscovery_Broadcast(IPAddress i_targetIp, int i_timeoutMillisec, int i_maxRetry, out List<KeyValuePair<IPAddress, SnmpV3UsmCommonParameters>> o_v3CommonParamsKeyValuePairList)
        {
            SnmpV3UserBasedSecurityModel usmParams;
            IPAddress currentIpa;
            SnmpV3UsmCommonParameters currentSnmpV3UsmCommonParams;
            usmParams = SnmpV3UserBasedSecurityModel.GetProveInstance();

            SnmpV3PlainFormatMessage plainMsg = new SnmpV3PlainFormatMessage(
                createMsgId(MSGID_FOR_ENGINEID_DISCOVERY), Constants.DEFAULT_MSG_MAX_SIZE,
                Message.Constants.MsgFlags.ReportableNoAuthNoPriv, Message.Constants.SecurityModel.UserbaseSecurityModel, usmParams.SecurityParameters, new byte[0], new byte[0]);

            GetRequest getData = new GetRequest();
            plainMsg.RegisterPdu(getData);

            SnmpV3CommunicationFormatMessage fMsg = usmParams.ConvertFormat(plainMsg);

            SnmpV3Usm v3Usm = new SnmpV3Usm(new byte[0] { }, new byte[0] { }, true);
            // Broadcast takes no retry count, so i_maxRetry is not used on this path.
            List<KeyValuePair<IPAddress, ISnmpMessage>> inMsgKeyValuePairList = v3Usm.sendBroadcast(i_targetIp, fMsg, i_timeoutMillisec);

            // A null list means the broadcast failed. An empty list still returns true with no
            // entries.
            if (inMsgKeyValuePairList == null)
            {
                o_v3CommonParamsKeyValuePairList = new List<KeyValuePair<IPAddress, SnmpV3UsmCommonParameters>>();
                return false;
            }

            o_v3CommonParamsKeyValuePairList = new List<KeyValuePair<IPAddress, SnmpV3UsmCommonParameters>>();
            foreach (KeyValuePair<IPAddress, ISnmpMessage> inMsgKeyValuePair in inMsgKeyValuePairList)
            {
                // Null or non-v3 replies from a responder are skipped, not treated as failure, so
                // one bad device does not drop the others.
                if (inMsgKeyValuePair.Value == null) continue;

                SnmpV3CommunicationFormatMessage v3Msg = inMsgKeyValuePair.Value as SnmpV3CommunicationFormatMessage;
                if (v3Msg == null) continue;

                SnmpV3UserBasedSecurityModel recvUsm = new SnmpV3UserBasedSecurityModel(v3Msg.SecurityParameters);
                currentIpa = inMsgKeyValuePair.Key;
                currentSnmpV3UsmCommonParams = new SnmpV3UsmCommonParameters(recvUsm.MsgAuthoritativeEngineId);

                KeyValuePair<IPAddress, SnmpV3UsmCommonParameters> v3CommonParamsKeyValuePair = new KeyValuePair<IPAddress, SnmpV3UsmCommonParameters>(currentIpa, currentSnmpV3UsmCommonParams);
                o_v3CommonParamsKeyValuePairList.Add(v3CommonParamsKeyValuePair);
            }

            return true;
        }

        /// <summary>
        /// USM Synchronization Unicast.
        /// </summary>
        /// <param name="i_targetIp">Target IP address to be queried.</param>
        /// <param name="i_targetEngineId">EngineID for opponent require authentication.(typically "0x8000......".)</param>
        /// <param name="i_timeoutMillisec">Waiting time until processing is terminated when no response comes back.(Unit:milliseconds.)</param>
        /// <param name="i_maxRetry">If response not received in "i_timeoutMillisec" time, send again. Retry number should be entered.</param>
        /// <param name="o_v3CommonParams">EngineID, EngineBoots and EngineTime are storted in this instance.</param>
        /// <returns>true on success, false on failure.</returns>
		public static bool Synchronization(IPAddress i_targetIp, byte[] i_targetEngineId, int i_timeoutMillisec, int i_maxRetry, out SnmpV3UsmCommonParameters o_v3CommonParams)
		{
			SnmpV3UserBasedSecurityModel usmParams;
			// This instance carries the target engine id but no user credentials. The reply's
			// boots and time are read from its unauthenticated security parameters.
			usmParams = SnmpV3UserBasedSecurityModel.GetSynchronizeInstance(i_targetEngineId);

			SnmpV3PlainFormatMessage plainMsg = new SnmpV3PlainFormatMessage(
				createMsgId(MSGID_FOR_ENGINEID_DISCOVERY), Constants.DEFAULT_MSG_MAX_SIZE,
                Message.Constants.MsgFlags.ReportableNoAuthNoPriv, Message.Constants.SecurityModel.UserbaseSecurityModel, usmParams.SecurityParameters, new byte[0], new byte[0]);

			GetRequest getData = new GetRequest();
			plainMsg.RegisterPdu(getData);

			SnmpV3CommunicationFormatMessage fMsg = usmParams.ConvertFormat(plainMsg);

			SnmpV3Usm v3Usm = new SnmpV3Usm(new byte[] { }, new byte[] { }, true);
			ISnmpMessage inMsg = v3Usm.sendUnicast(i_targetIp, fMsg, i_timeoutMillisec, i_maxRetry);

			if (inMsg == null)
			{
				o_v3CommonParams = new SnmpV3UsmCommonParameters();
				return false;
			}

			SnmpV3CommunicationFormatMessage v3In = inMsg as SnmpV3CommunicationFormatMessage;
			if (v3In == null)
			{
				o_v3CommonParams = new SnmpV3UsmCommonParameters();
				return false;
			}

			SnmpV3UserBasedSecurityModel recvUsm = new SnmpV3UserBasedSecurityModel(v3In.SecurityParameters);
			// The engine id stored is the one passed in, not the one in the reply. Only boots and
			// time are taken from the device.
			o_v3CommonParams = new SnmpV3UsmCommonParameters(i_targetEngineId, recvUsm.MsgAuthoritativeEngineBoots, recvUsm.MsgAuthoritativeEngineTime);
			return true;
		}

        /// <summary>
        /// USM Synchronization Unicast.
        /// 
        /// Use internal authentication password and/or privacy password.
        /// If authentication password and/or privacy password not set, empty password will be used.
        /// </summary>
        /// <param name="i_targetIp">Target IP address to be queried.</param>
        /// <param name="i_targetEngineId">EngineID for opponent require authentication.(typically "0x8000......".)</param>
        /// <param name="i_timeoutMillisec">Waiting time until processing is terminated when no response comes back.(Unit:milliseconds.)</param>
        /// <param name="i_maxRetry">If response not received in "i_timeoutMillisec" time, send again. Retry number should be entered.</param>
        /// <param name="o_v3CommonParams">EngineID, EngineBoots and EngineTime are storted in this instance.</param>
        /// <returns>true on success, false on failure.</returns>
        public bool Synchronization_SetParam(IPAddress i_targetIp, byte[] i_targetEngineId, int i_timeoutMillisec, int i_maxRetry, out SnmpV3UsmCommonParameters o_v3CommonParams)
		{
			// Boots and time are sent as 0 0 on purpose so the device answers with its current
			// values. Its reply carries the real clock.
			SnmpV3UserBasedSecurityModel usmParams = new SnmpV3UserBasedSecurityModel(i_targetEngineId, 0, 0,
				this.m_username, this.m_authenticationAlgorithm, this.m_authenticationPassword, this.m_privacyAlgorithm, this.m_privacyPassword);

			SnmpV3PlainFormatMessage plainMsg = new SnmpV3PlainFormatMessage(
					createMsgId(usmParams.MsgAuthoritativeEngineBoots), this.m_msgMaxSize,
					this.m_msgFlagsSync, Message.Constants.SecurityModel.UserbaseSecurityModel, usmParams.SecurityParameters, usmParams.MsgAuthoritativeEngineId, this.m_contextName);

			GetRequest getData = new GetRequest();
			plainMsg.RegisterPdu(getData);

			SnmpV3CommunicationFormatMessage fMsg = usmParams.ConvertFormat(plainMsg);

			ISnmpMessage inMsg = sendUnicast(i_targetIp, fMsg, i_timeoutMillisec, i_maxRetry);

			if (inMsg == null)
			{
				o_v3CommonParams = new SnmpV3UsmCommonParameters();
				return false;
			}

			SnmpV3CommunicationFormatMessage v3In = inMsg as SnmpV3CommunicationFormatMessage;
			if (v3In == null)
			{
				o_v3CommonParams = new SnmpV3UsmCommonParameters();
				return false;
			}

			SnmpV3UserBasedSecurityModel recvUsm = new SnmpV3UserBasedSecurityModel(v3In.SecurityParameters);
			// The reply is not decrypted or checked here. Only the security-parameter header is
			// parsed for boots and time.
			o_v3CommonParams = new SnmpV3UsmCommonParameters(i_targetEngineId, recvUsm.MsgAuthoritativeEngineBoots, recvUsm.MsgAuthoritativeEngineTime);
			return true;
		}

		#region GetRequest()
		/// <summary>
		/// USM GetRequest Unicast.
		/// </summary>
		/// <param name="i_target">Target IP address to query.</param>
		/// <param name="i_v3UsmCommonParams">EngineID, EngineBoots and EngineTime should be specified.</param>
		/// <param name="i_objectIdentifierList">List of strings SNMP OIDs.</param>
		/// <param name="i_timeoutMillisec">Waiting time until processing is terminated when no response comes back.(Unit:milliseconds.)</param>
		/// <param name="i_maxRetry">If response not received in "i_timeoutMillisec" time, send again. Retry number should be entered.</param>
		/// <param name="o_snmpResponse">Response includes SNMP OIDs and the values acquired.</param>
		/// <returns>true on success, false on failure.</returns>
		public bool GetRequest(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, List<string> i_objectIdentifierList, 
				int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_snmpResponse)
		{
			List<uint[]> objectIdentifierList = new List<uint[]>();

			foreach (string targetOidStr in i_objectIdentifierList)
			{
				uint[] targetOid;
				// OID strings that fail to parse are dropped without notice. If every string
				// fails, an empty varbind list is still sent.
				if (Utility.StringOidToUintArray(targetOidStr, out targetOid) == true)
				{
					objectIdentifierList.Add((uint[])targetOid.Clone());
				}
			}

			return GetRequest(i_target, i_v3UsmCommonParams, objectIdentifierList, i_timeoutMillisec, i_maxRetry, out o_snmpResponse);
		}

		/// <summary>
		/// USM GetRequest Unicast.
		/// </summary>
		/// <param name="i_target">Target IP address to query.</param>
		/// <param name="i_v3UsmCommonParams">EngineID, EngineBoots and EngineTime should be specified.</param>
		/// <param name="i_objectIdentifierList">List of byte array SNMP OIDs.</param>
		/// <param name="i_timeoutMillisec">Waiting time until processing is terminated when no response comes back.(Unit:milliseconds.)</param>
		/// <param name="i_maxRetry">If response not received in "i_timeoutMillisec" time, send again. Retry number should be entered.</param>
		/// <param name="o_snmpResponse">Response includes SNMP OIDs and the values acquired.</param>
		/// <returns>true on success, false on failure.</returns>
		public bool GetRequest(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, List<uint[]> i_objectIdentifierList, 
				int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_snmpResponse)
		{
			AbstractPdu pdu = new GetRequest();
			return getAndGetNextRequest_unicast(i_target, i_v3UsmCommonParams, pdu, i_objectIdentifierList, i_timeoutMillisec, i_maxRetry, out o_snmpResponse);
		}

        /// <summary>
        /// USM GetRequest Unicast with internal confirmation of the returned OIDs.
        /// Sometime the GetRequest to a target could fail due to unsynched engine boot time, we usually resync with synchronization first then proceed with the GetRequest.
        /// But on the other hand, the recipient of GetRequest doesnt complain about invalid user if the user is also unsynched.
        /// On internal confirmation, if the recipient doesnt have corresponding USM user, instead of empty or error oid, it returns the USM error OIDs.
        /// The following USM error OIDs need to be treated as GetRequest errors
        /// 1.3.6.1.6.3.15.1.1.1.0 Unsupported Security Levels
        /// 1.3.6.1.6.3.15.1.1.2.0 Not in Time Windows
        /// 1.3.6.1.6.3.15.1.1.3.0 Unknown User Name
        /// 1.3.6.1.6.3.15.1.1.4.0 Unknown Engine IDs
        /// 1.3.6.1.6.3.15.1.1.5.0 Wrong Digests
        /// 1.3.6.1.6.3.15.1.1.6.0 Decryption Errors
        /// And the following SNMP MPD error OIDs need to be treated as GetRequest errors
        /// 1.3.6.1.6.3.11.2.1.1.0 Unknown Security Model
        /// 1.3.6.1.6.3.11.2.1.2.0 Invalid Message
        /// 1.3.6.1.6.3.11.2.1.3.0 Unknown PDUs
        /// And the following SNMP TAR error OIDs need to be treated as GetRequest errors
        /// 1.3.6.1.6.3.12.1.4.0 Unavailable Context
        /// 1.3.6.1.6.3.12.1.5.0 Unknown Context
        /// </summary>
		public bool GetRequest_CheckReportOID(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, List<string> i_objectIdentifierList, 
												int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_snmpResponse)
		{
			List<uint[]> objectIdentifierList = new List<uint[]>();

			foreach (string targetOidStr in i_objectIdentifierList)
			{
				uint[] targetOid;
				if (Utility.StringOidToUintArray(targetOidStr, out targetOid) == true)
				{
					objectIdentifierList.Add((uint[])targetOid.Clone());
				}
			}

			AbstractPdu pdu = new GetRequest();
			// Report checking runs only on a successful exchange. A false result leaves the
			// response null.
			bool result = getAndGetNextRequest_unicast(i_target, i_v3UsmCommonParams, pdu, objectIdentifierList, i_timeoutMillisec, i_maxRetry, out o_snmpResponse);

			if (result == true && o_snmpResponse != null)
			{
				// Replaces the error status when a report OID is present, so a report does not
				// pass for a successful get.
				o_snmpResponse = this.checkReportOID(o_snmpResponse);
			}

			return result;
		}
		#endregion

		#region GetNextRequest()
		/// <summary>
		/// USM GetNextRequest Unicast.
		/// </summary>
		/// <param name="i_target">Target IP address to query.</param>
		/// <param name="i_v3UsmCommonParams">EngineID, EngineBoots and EngineTime should be specified.</param>
		/// <param name="i_objectIdentifierList">List of strings SNMP OIDs.</param>
		/// <param name="i_timeoutMillisec">Waiting time until processing is terminated when no response comes back.(Unit:milliseconds.)</param>
		/// <param name="i_maxRetry">If response not received in "i_timeoutMillisec" time, send again. Retry number should be entered.</param>
		/// <param name="o_snmpResponse">Response includes SNMP OIDs and the values acquired.</param>
		/// <returns>true on success, false on failure.</returns>
		public bool GetNextRequest(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, List<string> i_objectIdentifierList, 
				int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_snmpResponse)
		{
			List<uint[]> objectIdentifierList = new List<uint[]>();

			foreach (string targetOidStr in i_objectIdentifierList)
			{
				uint[] targetOid;
				if (Utility.StringOidToUintArray(targetOidStr, out targetOid) == true)
				{
					objectIdentifierList.Add((uint[])targetOid.Clone());
				}
			}

			return GetNextRequest(i_target, i_v3UsmCommonParams, objectIdentifierList, i_timeoutMillisec, i_maxRetry, out o_snmpResponse);
		}

		/// <summary>
		/// USM GetNextRequest Unicast.
		/// </summary>
		/// <param name="i_target">Target IP address to query.</param>
		/// <param name="i_v3UsmCommonParams">EngineID, EngineBoots and EngineTime should be specified.</param>
		/// <param name="i_objectIdentifierList">List of byte array SNMP OIDs.</param>
		/// <param name="i_timeoutMillisec">Waiting time until processing is terminated when no response comes back.(Unit:milliseconds.)</param>
		/// <param name="i_maxRetry">If response not received in "i_timeoutMillisec" time, send again. Retry number should be entered.</param>
		/// <param name="o_snmpResponse">Response includes SNMP OIDs and the values acquired.</param>
		/// <returns>true on success, false on failure.</returns>
		public bool GetNextRequest(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, List<uint[]> i_objectIdentifierList, 
				int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_snmpResponse)
		{
			AbstractPdu pdu = new GetNextRequest();
			return getAndGetNextRequest_unicast(i_target, i_v3UsmCommonParams, pdu, i_objectIdentifierList, i_timeoutMillisec, i_maxRetry, out o_snmpResponse);
		}
		#endregion

        #region Walk()
		/// <summary>
		/// USM Walk Unicast.
		/// </summary>
		/// <param name="i_target">Target IP address to query.</param>
		/// <param name="i_v3UsmCommonParams">EngineID, EngineBoots and EngineTime should be specified.</param>
		/// <param name="i_rootObjectIdentifier">Object Identifier to query as the rood of the Walk.</param>
		/// <param name="i_timeoutMillisec">Waiting time until processing is terminated when no response comes back.(Unit:milliseconds.)</param>
		/// <param name="i_maxRetry">If response not received in "i_timeoutMillisec" time, send again. Retry number should be entered.</param>
		/// <param name="o_walkResult">Response includes SNMP OIDs and the values acquired.</param>
		public void Walk(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, string i_rootObjectIdentifier, 
				int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_walkResult)
		{
			uint[] rootObjectIdentifierArray;
			if (!Utility.StringOidToUintArray(i_rootObjectIdentifier, out rootObjectIdentifierArray))
			{
				throw new System.ArgumentException();
			}

			Walk(i_target, i_v3UsmCommonParams, rootObjectIdentifierArray, i_timeoutMillisec, i_maxRetry, out o_walkResult);
		}

		/// <summary>
		/// USM Walk Unicast.
		/// </summary>
		/// <param name="i_target">Target IP address to query.</param>
		/// <param name="i_v3UsmCommonParams">EngineID, EngineBoots and EngineTime should be specified.</param>
		/// <param name="i_rootObjectIdentifier">Object Identifier to query as the rood of the Walk.</param>
		/// <param name="i_timeoutMillisec">Waiting time until processing is terminated when no response comes back.(Unit:milliseconds.)</param>
		/// <param name="i_maxRetry">If response not received in "i_timeoutMillisec" time, send again. Retry number should be entered.</param>
		/// <param name="o_walkResult">Response includes SNMP OIDs and the values acquired.</param>
		public void Walk(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, uint[] i_rootObjectIdentifier, 
				int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_walkResult)
		{
			if (i_target == null)
			{
				throw new System.ArgumentNullException();
			}

			if (i_v3UsmCommonParams == null)
			{
				throw new System.ArgumentNullException();
			}

			if (i_rootObjectIdentifier == null)
			{
				throw new System.ArgumentNullException();
			}

            string walkRootOidStr;
            // The root is turned into a string only for the subtree test in the loop. A root that
            // cannot be converted is rejected before any request is sent.
            if (!Utility.UintArrayToOidString((uint[])i_rootObjectIdentifier.Clone(), out walkRootOidStr))
            {
                throw new System.ArgumentException();
            }

			AbstractPdu pdu = new GetNextRequest();
			uint[] targetOid = (uint[])i_rootObjectIdentifier.Clone();
			List<SnmpVarBind> varBindArray = new List<SnmpVarBind>();
            // Starts as GenErr, so a walk that collects nothing reports GenErr with index 0. After
            // each accepted varbind it takes that response's status, which is always NoError at
            // that point.
            Constants.SnmpErrorStatus errorStatus = Constants.SnmpErrorStatus.GenErr;
            int errorIndex = 0;
			List<uint[]> objectIdentifierList = new List<uint[]>();
			// The loop ends only on a send or decode failure, a non-NoError status, leaving the
			// subtree or an answer that did not advance. It has no iteration cap.
			while (true)
			{
				objectIdentifierList.Clear();
				objectIdentifierList.Add(targetOid);
				SnmpGetResponse snmpResponse;
				if (!getAndGetNextRequest_unicast(i_target, i_v3UsmCommonParams, pdu, objectIdentifierList, i_timeoutMillisec, i_maxRetry, out snmpResponse))
				{
					break;
				}
				else if (snmpResponse.ErrorStatus != Constants.SnmpErrorStatus.NoError)
				{
					break;
				}
				else
				{
					// Only the first varbind is read, because each request in this loop carries
					// exactly one OID.
					string resultOidStr = snmpResponse.VarBindList[0].OidString;
					// An end-of-MIB-view answer repeats the requested OID instead of moving on.
					bool advanced = !System.Linq.Enumerable.SequenceEqual(snmpResponse.VarBindList[0].OidUIntArray, targetOid);
					// The next GetNext starts from the OID just returned, so each pass moves
					// forward by one variable.
					targetOid = (uint[])snmpResponse.VarBindList[0].OidUIntArray.Clone();

					// The walk stops at the first returned OID that does not start with the root
					// string followed by a dot, i.e. the first OID outside the root subtree, or
					// at an answer that did not advance.
					if (resultOidStr.StartsWith(walkRootOidStr + ".") == false || !advanced)
					{
						break;
					}
					else
					{
						varBindArray.Add(snmpResponse.VarBindList[0]);
						errorStatus = snmpResponse.ErrorStatus;
						errorIndex = snmpResponse.ErrorIndex;
					}
				}
			}

			o_walkResult = new SnmpGetResponse(i_target, errorStatus, errorIndex, varBindArray);
		}
		#endregion

        #region SetRequest()
		/// <summary>
		/// USM SetRequest Unicast.
		/// </summary>
		/// <param name="i_target">Target IP address to query.</param>
		/// <param name="i_v3UsmCommonParams">EngineID, EngineBoots and EngineTime should be specified.</param>
		/// <param name="i_setRequestList">List of OID & Value pair.</param>
		/// <param name="i_timeoutMillisec">Waiting time until processing is terminated when no response comes back.(Unit:milliseconds.)</param>
		/// <param name="i_maxRetry">If response not received in "i_timeoutMillisec" time, send again. Retry number should be entered.</param>
		/// <param name="o_snmpResponse">Response includes SNMP OIDs and the values acquired.</param>
		/// <returns>true on success, false on failure.</returns>
		public bool SetRequest_Unicast(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, List<SnmpSetRequest> i_setRequestList, 
				int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_snmpResponse)
		{
			if (i_target == null) { throw new System.ArgumentNullException(); }
			if (i_setRequestList == null) { throw new System.ArgumentNullException(); }

			// i_v3UsmCommonParams is dereferenced without a null check, so null throws
			// NullReferenceException and not ArgumentNullException.
			SnmpV3UserBasedSecurityModel usmParams = new SnmpV3UserBasedSecurityModel(i_v3UsmCommonParams.EngineId,
				i_v3UsmCommonParams.EngineBoots, i_v3UsmCommonParams.EngineTime,
				this.m_username, this.m_authenticationAlgorithm, this.m_authenticationPassword, this.m_privacyAlgorithm, this.m_privacyPassword);

			SnmpV3PlainFormatMessage plainMsg = new SnmpV3PlainFormatMessage(
					createMsgId(usmParams.MsgAuthoritativeEngineBoots), this.m_msgMaxSize,
					this.m_msgFlags, Message.Constants.SecurityModel.UserbaseSecurityModel, usmParams.SecurityParameters, usmParams.MsgAuthoritativeEngineId, this.m_contextName);

			SetRequest setData = new SetRequest();
			// Null entries and entries without a varbind are skipped. An all-null list still sends
			// a SetRequest with no varbinds.
			foreach (SnmpSetRequest snmpSetRequest in i_setRequestList)
			{
				if (snmpSetRequest == null) continue;
				if (snmpSetRequest.VarBind == null) continue;
				setData.AddVarBind(snmpSetRequest.VarBind);
			}
			plainMsg.RegisterPdu(setData);

			SnmpV3CommunicationFormatMessage fMsg = usmParams.ConvertFormat(plainMsg);

			ISnmpMessage inMsg = sendUnicast(i_target, fMsg, i_timeoutMillisec, i_maxRetry);

			if (inMsg == null)
			{
				o_snmpResponse = null;
				return false;
			}

			SnmpV3CommunicationFormatMessage v3In = inMsg as SnmpV3CommunicationFormatMessage;
			if (v3In == null)
			{
				o_snmpResponse = null;
				return false;
			}

			// Reply decoding uses this instance's credentials. If they do not match the device,
			// ConvertFormat returns null and the call returns false.
			SnmpV3UserBasedSecurityModel recvUsm = new SnmpV3UserBasedSecurityModel(v3In.SecurityParameters, 
					this.m_authenticationAlgorithm, this.m_authenticationPassword, this.m_privacyAlgorithm, this.m_privacyPassword);
			SnmpV3PlainFormatMessage recvMsg = recvUsm.ConvertFormat(v3In);

			if (recvMsg == null)
			{
				o_snmpResponse = null;
				return false;
			}

            AbstractPdu scopePdu = recvMsg.Pdu as AbstractPdu;
			if (scopePdu == null)
			{
				o_snmpResponse = null;
				return false;
			}

			AbstractVarBind[] varBindList = scopePdu.GetVarBindList();
			if (varBindList == null) {
				o_snmpResponse = null;
				return false;
			}

			// A reply with zero varbinds counts as a failure, not as an empty success.
			if (varBindList.Length == 0)
			{
				o_snmpResponse = null;
				return false;
			}

			List<SnmpVarBind> localVarBindList = new List<SnmpVarBind>();
			foreach (AbstractVarBind varBind in varBindList)
			{
				// Null varbinds are skipped, so the response list can be shorter than the reply
				// and ErrorIndex positions may not line up with it.
				if (varBind == null) continue;
				localVarBindList.Add(new SnmpVarBind(varBind));
			}

			o_snmpResponse = new SnmpGetResponse(i_target, (Constants.SnmpErrorStatus)scopePdu.ErrorStatus, scopePdu.ErrorIndex, localVarBindList);
			return true;
		}

        /// <summary>
        /// USM SetRequest Unicast with internal confirmation of the returned OIDs.
        /// Sometime the SetRequest to a target could fail due to unsynched engine boot time, we usually resync with synchronization first then proceed with the SetRequest.
        /// But on the other hand, the recipient of SetRequest doesnt complain about invalid user if the user is also unsynched.
        /// On internal confirmation, if the recipient doesnt have corresponding USM user, instead of empty or error oid, it returns the USM error OIDs.
        /// The following USM error OIDs need to be treated as SetRequest errors
        /// 1.3.6.1.6.3.15.1.1.1.0 Unsupported Security Levels
        /// 1.3.6.1.6.3.15.1.1.2.0 Not in Time Windows
        /// 1.3.6.1.6.3.15.1.1.3.0 Unknown User Name
        /// 1.3.6.1.6.3.15.1.1.4.0 Unknown Engine IDs
        /// 1.3.6.1.6.3.15.1.1.5.0 Wrong Digests
        /// 1.3.6.1.6.3.15.1.1.6.0 Decryption Errors
        /// And the following SNMP MPD error OIDs need to be treated as SetRequest errors
        /// 1.3.6.1.6.3.11.2.1.1.0 Unknown Security Model
        /// 1.3.6.1.6.3.11.2.1.2.0 Invalid Message
        /// 1.3.6.1.6.3.11.2.1.3.0 Unknown PDUs
        /// And the following SNMP TAR error OIDs need to be treated as SetRequest errors
        /// 1.3.6.1.6.3.12.1.4.0 Unavailable Context
        /// 1.3.6.1.6.3.12.1.5.0 Unknown Context
        /// </summary>
        public bool SetRequest_Unicast_CheckReportOID(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, List<SnmpSetRequest> i_setRequestList,
                                                       int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_snmpResponse)
        {
            bool result = SetRequest_Unicast(i_target, i_v3UsmCommonParams, i_setRequestList, i_timeoutMillisec, i_maxRetry, out o_snmpResponse);

            if (result == true && o_snmpResponse != null)
            {
                o_snmpResponse = this.checkReportOID(o_snmpResponse);
            }

            return result;
        }
		#endregion

		private bool getAndGetNextRequest_unicast(IPAddress i_target, SnmpV3UsmCommonParameters i_v3UsmCommonParams, AbstractPdu i_pdu, List<uint[]> i_objectIdentifierList, 
				int i_timeoutMillisec, int i_maxRetry, out SnmpGetResponse o_snmpResponse)
		{
			if (i_target == null)
			{
				throw new System.ArgumentNullException();
			}

			if (i_v3UsmCommonParams == null)
			{
				throw new System.ArgumentNullException();
			}

			if (i_pdu == null)
			{
				throw new System.ArgumentNullException();
			}

			if (i_objectIdentifierList == null)
			{
				throw new System.ArgumentNullException();
			}

			SnmpV3UserBasedSecurityModel usmParams = new SnmpV3UserBasedSecurityModel(i_v3UsmCommonParams.EngineId, 
				i_v3UsmCommonParams.EngineBoots, i_v3UsmCommonParams.EngineTime,
				this.m_username, this.m_authenticationAlgorithm, this.m_authenticationPassword, this.m_privacyAlgorithm, this.m_privacyPassword);

			SnmpV3PlainFormatMessage plainMsg = new SnmpV3PlainFormatMessage(
					createMsgId(usmParams.MsgAuthoritativeEngineBoots), this.m_msgMaxSize,
					this.m_msgFlags, Message.Constants.SecurityModel.UserbaseSecurityModel, usmParams.SecurityParameters, usmParams.MsgAuthoritativeEngineId, this.m_contextName);

			// The PDU passed in is cloned, so Walk can reuse one GetNext template across
			// iterations without varbinds building up.
			AbstractPdu _pdu = (AbstractPdu)i_pdu.Clone();

			foreach (uint[] oid in i_objectIdentifierList)
			{
				// Each OID is sent with a Null value, as get and get-next requests carry no
				// values.
				Null dummy = new Null(oid);
				_pdu.AddVarBind(dummy);
			}

			plainMsg.RegisterPdu(_pdu);

			SnmpV3CommunicationFormatMessage fMsg = usmParams.ConvertFormat(plainMsg);

			ISnmpMessage inMsg = sendUnicast(i_target, fMsg, i_timeoutMillisec, i_maxRetry);

			if (inMsg == null)
			{
				o_snmpResponse = null;
				return false;
			}

			SnmpV3CommunicationFormatMessage v3In = inMsg as SnmpV3CommunicationFormatMessage;
			if (v3In == null)
			{
				o_snmpResponse = null;
				return false;
			}

			SnmpV3UserBasedSecurityModel recvUsm = new SnmpV3UserBasedSecurityModel(v3In.SecurityParameters, 
					this.m_authenticationAlgorithm, this.m_authenticationPassword, this.m_privacyAlgorithm, this.m_privacyPassword);
			SnmpV3PlainFormatMessage recvMsg = recvUsm.ConvertFormat(v3In);

			if (recvMsg == null)
			{
				o_snmpResponse = null;
				return false;
			}

            AbstractPdu scopePdu = recvMsg.Pdu as AbstractPdu;

			if (scopePdu == null)
			{
				o_snmpResponse = null;
				return false;
			}

			AbstractVarBind[] varBindList = scopePdu.GetVarBindList();
			if (varBindList == null) {
				o_snmpResponse = null;
				return false;
			}

			if (varBindList.Length == 0)
			{
				o_snmpResponse = null;
				return false;
			}

			List<SnmpVarBind> localVarBindList = new List<SnmpVarBind>();
			foreach (AbstractVarBind varBind in varBindList)
			{
				if (varBind == null) continue;
				localVarBindList.Add(new SnmpVarBind(varBind));
			}

			// The PDU error status is cast straight to the local enum. Report statuses are added
			// later, only by checkReportOID.
			o_snmpResponse = new SnmpGetResponse(i_target, (Constants.SnmpErrorStatus)scopePdu.ErrorStatus, scopePdu.ErrorIndex, localVarBindList);
			return true;
		}

		#region createMsgId()
        /// <summary>
        /// Create SNMP message Id.
        /// </summary>
        /// <param name="i_engineBoots">The value of i_engineBoots</param>
        /// <returns>The value of createMsgId(i_engineBoots).</returns>
        public static int CreateMsgId(int i_engineBoots)
        {
            return createMsgId(i_engineBoots);
        }

        /// <summary>
        /// Create SNMP message Id.
        /// </summary>
        /// <param name="i_engineBoots">i_engineBoots</param>
        /// <returns>The result of "(msgIdUpperCounter | m_msgIdLowerCounter ) & 0x7fffffff"</returns>
        private static int createMsgId(int i_engineBoots)
        {
            int returnMsgId = 0;

            // The counter is static and shared by every instance, so the read and increment must
            // happen under one lock or two threads could get the same id.
            lock (SnmpV3Usm.sync)
            {
                // Boots fill the upper 16 bits. Bits of boots above 15 are shifted out, and bit 15
                // is cleared by the mask below.
                int msgIdUpperCounter = i_engineBoots << 16;
                int msgIdLowerCounter = m_msgIdLowerCounter & 0x0000ffff;

                // Example: boots 3 and lower counter 5 give (3 << 16) | 5 = 0x00030005 = 196613.
                // The 0x7fffffff mask keeps the id non-negative even when boots reach bit 15,
                // since boots of 0x8000 or more shift into the sign bit.
                returnMsgId = (msgIdUpperCounter | msgIdLowerCounter) & 0x7fffffff;

                // The lower counter wraps from 0xffff back to 0, so at most 65536 ids exist per
                // boots value before one repeats.
                m_msgIdLowerCounter = (m_msgIdLowerCounter + 1) & 0x0000ffff;

                return returnMsgId;
            }
        }

        /// <summary>
        /// Reset the instance based on contents of OID
        /// </summary>
        /// <param name="i_snmpResponse">A source instance</param>
        /// <returns>A result instance</returns>
        private SnmpGetResponse checkReportOID(SnmpGetResponse i_snmpResponse)
        {
            SnmpGetResponse retVal = i_snmpResponse;
            if (i_snmpResponse.VarBindList != null)
            {
                Constants.SnmpErrorStatus realError = i_snmpResponse.ErrorStatus;
                foreach (SnmpVarBind snmpVarBind in i_snmpResponse.VarBindList)
                {
                    // Matching is by exact OID string, and the last report OID in the list wins. A
                    // response with none of these OIDs keeps its original error status.
                    switch (snmpVarBind.OidString)
                    {
                        case Constants.ERROR_OID_USMSTATSUNSUPPORTEDSECLEVELS:
                            realError = Constants.SnmpErrorStatus.usmStatsUnsupportedSecLevels;
                            break;
                        case Constants.ERROR_OID_USMSTATSNOTINTIMEWINDOWS:
                            realError = Constants.SnmpErrorStatus.usmStatsNotInTimeWindows;
                            break;
                        case Constants.ERROR_OID_USMSTATSUNKNOWNUSERNAMES:
                            realError = Constants.SnmpErrorStatus.usmStatsUnknownUserNames;
                            break;
                        case Constants.ERROR_OID_USMSTATSUNKNOWNENGINEIDS:
                            realError = Constants.SnmpErrorStatus.usmStatsUnknownEngineIDs;
                            break;
                        case Constants.ERROR_OID_USMSTATSWRONGDIGESTS:
                            realError = Constants.SnmpErrorStatus.usmStatsWrongDigests;
                            break;
                        case Constants.ERROR_OID_USMSTATSDECRYPTIONERRORS:
                            realError = Constants.SnmpErrorStatus.usmStatsDecryptionErrors;
                            break;
                        // This entry has no instance suffix, so it matches only a varbind whose
                        // OID string is exactly this value.
                        case Constants.ERROR_OID_SNMPMPDSTATS:
                            realError = Constants.SnmpErrorStatus.snmpMPDStats;
                            break;
                        case Constants.ERROR_OID_SNMPUNKNOWNSECURITYMODELS:
                            realError = Constants.SnmpErrorStatus.snmpUnknownSecurityModels;
                            break;
                        case Constants.ERROR_OID_SNMPINVALIDMSGS:
                            realError = Constants.SnmpErrorStatus.snmpInvalidMsgs;
                            break;
                        case Constants.ERROR_OID_SNMPUNKNOWNPDUHANDLERS:
                            realError = Constants.SnmpErrorStatus.snmpUnknownPDUHandlers;
                            break;
                        case Constants.ERROR_OID_SNMPUNAVAILABLECONTEXTS:
                            realError = Constants.SnmpErrorStatus.snmpUnavailableContexts;
                            break;
                        case Constants.ERROR_OID_SNMPUNKNOWNCONTEXTS:
                            realError = Constants.SnmpErrorStatus.snmpUnknownContexts;
                            break;
                        default:
                            break;
                    }
                }
                // A new response is always built when the varbind list is non-null, using a copy
                // of the list. When the list is null, the original object is returned unchanged.
                retVal = new SnmpGetResponse(i_snmpResponse.ResponseSource, realError, i_snmpResponse.ErrorIndex, new List<SnmpVarBind>(i_snmpResponse.VarBindList));
            }
            return retVal;
        }
		#endregion
	}
}
