/*
 * Runs SNMPv3 get and set requests under the user-based security model. Each attempt gets the
 * agent's engine ID (discovered once and then cached in the preferences), synchronizes to get the
 * current engine boots and time, and builds a plain v3 message around the request PDU. The
 * security model then turns that message into the form to send, the message is sent, and the reply
 * is turned back to get the GetResponse. Attempts run Retries + 1 times, a null at any step counts
 * as a failed attempt, and TimeoutException is thrown when all attempts fail. Set follows the same
 * path as get.
 */
using Selnevel.PelneNex.Protocol.Snmp.Communication;
using Selnevel.PelneNex.Protocol.Snmp.Message;
using Selnevel.PelneNex.Protocol.Snmp.Message.Factory;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.Security;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    public class SnmpV3Requester : SnmpRequester
    {
        private readonly SnmpV3Parameters m_snmpParameters;
        private readonly SnmpV3Preferences m_snmpPreferences;

        public SnmpV3Requester(SnmpV3Parameters i_params, SnmpV3Preferences i_prefs)
        {
            // When no preferences are passed, the cached engine ID lives only in this requester's
            // own preferences.
            this.m_snmpPreferences = i_prefs ?? new SnmpV3Preferences();
            this.m_snmpParameters = i_params;
        }

        #region Get
        protected override GetResponse GetTemplate(IPAddress i_target, AbstractPdu i_request, uint[][] i_oids)
        {
            // Adds one Null var-bind per OID to the caller's PDU, which keeps them if it is
            // reused.
            foreach (var oid in i_oids)
                i_request.AddVarBind(new Null(oid));

            // With Retries = 0 there is exactly one attempt. Every attempt synchronizes again, so
            // engine time is fresh for each send.
            for (int retryCount = 0; retryCount <= m_snmpParameters.Retries; retryCount++)
            {
                var res = commandUsing(i_target, i_request, m_snmpParameters);
                if (res != null)
                    return res;
            }
            throw new TimeoutException("Socket Timeout Error!!");
        }

        protected override async Task<GetResponse> GetTemplateAsync(IPAddress i_target, AbstractPdu i_request, uint[][] i_oids)
        {
            foreach (var oid in i_oids)
                i_request.AddVarBind(new Null(oid));

            for (int retryCount = 0; retryCount <= m_snmpParameters.Retries; retryCount++)
            {
                var res = await commandUsingAsync(i_target, i_request, m_snmpParameters);
                if (res != null)
                    return res;
            }
            throw new TimeoutException("Socket Timeout Error!!");
        }

        private GetResponse commandUsing(IPAddress i_target, AbstractPdu i_request, SnmpV3Parameters i_param)
        {
            var param = MakeCommonParameters(i_target, i_param);
            // Null here means discovery or synchronization failed, and the loop treats that as a
            // timeout.
            if (param == null)
                return null;

            var generatedMessage = MakeEncryptedMessage(i_request, i_param, param);
            var receivedMsg = sendUnicast(i_target, generatedMessage);

            if (receivedMsg == null)
                return null;

            // Turning the reply back is outside sendUnicast's catch, so an error here reaches the
            // caller instead of starting another attempt.
            return MakeDecryptMessage(i_param, receivedMsg);
        }

        private async Task<GetResponse> commandUsingAsync(IPAddress i_target, AbstractPdu i_request, SnmpV3Parameters i_param)
        {
            var param = MakeCommonParameters(i_target, i_param);
            if (param == null)
                return null;

            var generatedMessage = MakeEncryptedMessage(i_request, i_param, param);
            var receivedMsg = await sendUnicastAsync(i_target, generatedMessage);

            if (receivedMsg == null)
                return null;

            return MakeDecryptMessage(i_param, receivedMsg);
        }

        /// <summary>
        /// Gets the configured passwords again and turns the reply back using the security
        /// parameters carried in the reply itself. The casts between the enum types convert by
        /// number.
        /// </summary>
        private static GetResponse MakeDecryptMessage(SnmpV3Parameters i_param, ISnmpMessage receivedMsg)
        {
            var receivedV3Msg = receivedMsg as SnmpV3CommunicationFormatMessage;
            var password = i_param.PrivacyPassword;
            // Only flags exactly equal to AuthNoPriv (0x1) blank the privacy password. A reply
            // flagged ReportableAuthNoPriv (0x5) keeps the configured password.
            if (receivedV3Msg.MsgFlags == Message.Constants.MsgFlags.AuthNoPriv)
                password = "";
            return new SnmpV3UserBasedSecurityModel(receivedV3Msg.SecurityParameters,
                (SnmpV3UserBasedSecurityModel.AuthenticationHashAlgorithm)i_param.ToHashAlgorithm(),
                UTF8Encoding.UTF8.GetBytes(i_param.AuthenticationPassword),
                (SnmpV3UserBasedSecurityModel.PrivacyAlgorithm)i_param.ToPrivacyAlgorithm(),
                UTF8Encoding.UTF8.GetBytes(password)).ConvertFormat(receivedV3Msg).Pdu as GetResponse;
        }

        private static SnmpV3CommunicationFormatMessage MakeEncryptedMessage(AbstractPdu i_request, SnmpV3Parameters i_param, SnmpV3UsmCommonParameters param)
        {
            // The engine ID, boots and time from synchronization set up the model that
            // authenticates and encrypts the outgoing message, and all strings are encoded as
            // UTF-8.
            var usm = new SnmpV3UserBasedSecurityModel(param.EngineId, param.EngineBoots, param.EngineTime, UTF8Encoding.UTF8.GetBytes(i_param.UserName),
                (SnmpV3UserBasedSecurityModel.AuthenticationHashAlgorithm)i_param.ToHashAlgorithm(), UTF8Encoding.UTF8.GetBytes(i_param.AuthenticationPassword),
                (SnmpV3UserBasedSecurityModel.PrivacyAlgorithm)i_param.ToPrivacyAlgorithm(), UTF8Encoding.UTF8.GetBytes(i_param.PrivacyPassword));

            // The message ID is seeded from the first four bytes of the engine ID, so an engine ID
            // shorter than four bytes makes BitConverter throw. The advertised maximum size is 484,
            // the same as SnmpV1Message.MAX_BINARY_LENGTH.
            var generatedMessage = new SnmpV3PlainFormatMessage(
                SnmpV3Usm.CreateMsgId(BitConverter.ToInt32(param.EngineId, 0)), Constants.DEFAULT_MSG_MAX_SIZE,
                (Message.Constants.MsgFlags)i_param.SecurityLV, Message.Constants.SecurityModel.UserbaseSecurityModel,
                usm.SecurityParameters, param.EngineId, UTF8Encoding.UTF8.GetBytes(i_param.ContextName));
            // The PDU must be registered on the plain message before ConvertFormat, which produces
            // the form that is sent, with authentication and encryption applied according to the
            // flags.
            generatedMessage.RegisterPdu(i_request);
            return usm.ConvertFormat(generatedMessage);
        }

        private SnmpV3UsmCommonParameters MakeCommonParameters(IPAddress i_target, SnmpV3Parameters i_param)
        {
            SnmpV3UsmCommonParameters commonParams;
            // Discovery runs only when nothing is cached. After that, every later call of this
            // requester reuses the saved engine ID.
            if (m_snmpPreferences.EngineID == null)
            {
                // From the discovery result only EngineId is kept. The out variable is overwritten
                // by synchronization below.
                var queryOK = SnmpV3Usm.EngineIdDiscovery_Unicast(i_target, i_param.Timeout, 0, out commonParams);
                if (!queryOK)
                    return null;

                m_snmpPreferences.EngineID = commonParams.EngineId;
            }

            var usmParam = new SnmpV3Usm(0, (Constants.MsgFlags)i_param.SecurityLV,
                UTF8Encoding.UTF8.GetBytes(i_param.UserName),
                i_param.ToHashAlgorithm(), UTF8Encoding.UTF8.GetBytes(i_param.AuthenticationPassword),
                i_param.ToPrivacyAlgorithm(), UTF8Encoding.UTF8.GetBytes(i_param.PrivacyPassword), UTF8Encoding.UTF8.GetBytes(i_param.ContextName));

            // Synchronizes against the cached engine ID, and the result supplies the engine ID,
            // boots and time for the outgoing message.
            var syncQueryOk = usmParam.Synchronization_SetParam(i_target, m_snmpPreferences.EngineID, i_param.Timeout, 0, out commonParams);
            if (!syncQueryOk)
                return null;

            return commonParams;
        }

        protected ISnmpMessage sendUnicast(IPAddress i_target, ISnmpMessage i_message)
        {
            ISnmpMessage received = null;
            try
            {
                // Encoding happens inside the try, so encoding, send and parse errors all become a
                // null reply.
                byte[] buf = new Unicast().SendMessage(Constants.DEFAULT_SOURCE_PORT, Constants.SNMP_PORT, i_target, i_message.ToByteArray(), m_snmpParameters.Timeout, 0);

                // A null buffer and an empty buffer both mean that nothing was received.
                if (buf == null)
                    return received;
                if (buf.Length == 0)
                    return received;

                received = (new SnmpMessageFactory()).Create(buf);
                return received;
            }
            catch (Exception)
            {
                return received;
            }
        }

        /// <summary>
        /// Async version of sendUnicast with the same null-on-failure behaviour.
        /// </summary>
        protected async Task<ISnmpMessage> sendUnicastAsync(IPAddress i_target, ISnmpMessage i_message)
        {
            ISnmpMessage received = null;
            try
            {
                byte[] buf = await new Unicast().SendMessageAsync(Constants.DEFAULT_SOURCE_PORT, Constants.SNMP_PORT, i_target, i_message.ToByteArray(), m_snmpParameters.Timeout, 0);

                if (buf == null)
                    return received;
                if (buf.Length == 0)
                    return received;

                SnmpMessageFactory messageFactory = new SnmpMessageFactory();
                received = messageFactory.Create(buf);

                return received;
            }
            catch (Exception)
            {
                return received;
            }
        }
        #endregion


        #region Set

        protected override GetResponse SetTemplate(IPAddress i_target, AbstractPdu io_request, uint[][] i_oids, int[] i_types, byte[][] i_data)
        {
            // The var-binds go in once, before the loop, so every retry sends the same set
            // request.
            this.addVarBind(io_request, i_oids, i_types, i_data);

            for (int retryCount = 0; retryCount <= m_snmpParameters.Retries; retryCount++)
            {
                var res = commandUsing(i_target, io_request, m_snmpParameters);
                if (res != null)
                    return res;
            }
            throw new TimeoutException("Socket Timeout Error!!");
        }
        #endregion
    }
}
