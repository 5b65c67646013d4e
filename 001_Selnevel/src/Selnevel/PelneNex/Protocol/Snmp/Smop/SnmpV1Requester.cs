/*
 * Runs SNMPv1 get and set requests for a base requester by trying community names until one gets a
 * reply. A community name cached in the preferences is tried first. If it fails, each name in the
 * parameters' list is tried in order, and the whole list is repeated Retries + 1 times. The first
 * name that gets a reply is saved back into the preferences for later calls. Each attempt wraps
 * the same request PDU in a new v1 message, sends it to the SNMP port and parses the reply. An
 * exception, an empty reply or a reply that is not a GetResponse counts as no answer, and
 * TimeoutException is thrown once every attempt has failed.
 */
using Selnevel.PelneNex.Protocol.Snmp.Communication;
using Selnevel.PelneNex.Protocol.Snmp.Message;
using Selnevel.PelneNex.Protocol.Snmp.Message.Factory;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    public class SnmpV1Requester : SnmpRequester
    {
        private readonly SnmpV1Parameters m_snmpParameters;
        private readonly SnmpV1Preferences m_snmpPreferences;

        public SnmpV1Requester(SnmpV1Parameters i_params, SnmpV1Preferences i_prefs)
        {
            // When no preferences are passed, a private instance is created, so the cached
            // community name still works but lives only inside this requester.
            m_snmpPreferences = i_prefs ?? new SnmpV1Preferences();
            m_snmpParameters = i_params;
        }


        #region Get

        protected override GetResponse GetTemplate(IPAddress i_target, AbstractPdu i_request, uint[][] i_oids)
        {
            // A get carries no values, so each OID goes in as a Null var-bind. The var-binds are
            // added to the caller's PDU object, so reusing one PDU across calls keeps the earlier
            // var-binds.
            foreach (var oid in i_oids)
                i_request.AddVarBind(new Null(oid));

            // The cached name gets one extra try that does not count toward Retries. If it fails,
            // the full list is still tried, which may include the same name again.
            if (m_snmpPreferences.CommunityName != null)
            {
                var res = getUsing(i_target, i_request, m_snmpPreferences.CommunityName);
                if (res != null)
                    return res;
            }

            // With Retries = 2 and names {"a","b","c"}, up to 9 sends follow the cached try. An
            // empty list skips straight to the timeout.
            for (int retryCount = 0; retryCount <= m_snmpParameters.Retries; retryCount++)
            {
                foreach (var communityName in m_snmpParameters.CommunityNames)
                {
                    var res = getUsing(i_target, i_request, communityName);
                    if (res != null)
                    {
                        // The cache changes only when a listed name succeeds, so a name that
                        // worked once stays first until another one replaces it.
                        m_snmpPreferences.CommunityName = communityName;
                        return res;
                    }
                }
            }
            throw new TimeoutException("Socket Timeout Error!!");
        }
        /// <summary>
        /// Async version of GetTemplate with the same order of attempts and the same caching.
        /// </summary>
        protected override async Task<GetResponse> GetTemplateAsync(IPAddress i_target, AbstractPdu i_request, uint[][] i_oids)
        {
            foreach (var oid in i_oids)
                i_request.AddVarBind(new Null(oid));

            if (m_snmpPreferences.CommunityName != null)
            {
                var res = await getUsingAsync(i_target, i_request, m_snmpPreferences.CommunityName);
                if (res != null)
                    return res;
            }

            for (int retryCount = 0; retryCount <= m_snmpParameters.Retries; retryCount++)
            {
                foreach (var communityName in m_snmpParameters.CommunityNames)
                {
                    var res = await getUsingAsync(i_target, i_request, communityName);
                    if (res != null)
                    {
                        m_snmpPreferences.CommunityName = communityName;
                        return res;
                    }
                }
            }
            throw new TimeoutException("Socket Timeout Error!!");
        }

        private GetResponse getUsing(IPAddress i_target, AbstractPdu i_request, string i_community)
        {
            // The community is encoded as UTF-8, and a new message is built for each attempt, so
            // only the community changes from one try to the next.
            var generatedMsg = new SnmpV1Message(i_community, Encoding.UTF8);

            generatedMsg.RegisterPdu(i_request);
            var receivedMsg = sendUnicast(i_target, generatedMsg);

            if (receivedMsg == null)
                return null;

            // A reply with any other PDU type turns into null here, so the caller treats it like a
            // timeout and moves on to the next name.
            return receivedMsg.Pdu as Message.Pdu.GetResponse;
        }

        private async Task<GetResponse> getUsingAsync(IPAddress i_target, AbstractPdu i_request, string i_community)
        {
            var generatedMsg = new SnmpV1Message(i_community, Encoding.UTF8);

            generatedMsg.RegisterPdu(i_request);
            var receivedMsg = await sendUnicastAsync(i_target, generatedMsg);

            if (receivedMsg == null)
                return null;

            return receivedMsg.Pdu as Message.Pdu.GetResponse;
        }

        protected ISnmpMessage sendUnicast(IPAddress i_target, ISnmpMessage i_message)
        {

            ISnmpMessage received = null;
            try
            {
                // ToByteArray runs inside the try, so a message over 484 bytes throws
                // InvalidOperationException and ends up as a null reply rather than an error. Each
                // attempt waits up to the configured Timeout.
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
            // The OIDs, types and data go into the request once, before any attempt, so every
            // community retry sends the same var-binds.
            this.addVarBind(io_request, i_oids, i_types, i_data);

            if (m_snmpPreferences.CommunityName != null)
            {
                var res = setUsing(i_target, io_request, m_snmpPreferences.CommunityName);
                if (res != null)
                    return res;
            }

            for (int retryCount = 0; retryCount <= m_snmpParameters.Retries; retryCount++)
            {
                foreach (var communityName in m_snmpParameters.CommunityNames)
                {
                    var res = setUsing(i_target, io_request, communityName);
                    if (res != null)
                    {
                        m_snmpPreferences.CommunityName = communityName;
                        return res;
                    }
                }
            }
            throw new TimeoutException("Socket Timeout Error!!");
        }

        /// <summary>
        /// Same steps as getUsing. Set has only a blocking path.
        /// </summary>
        private GetResponse setUsing(IPAddress i_target, AbstractPdu i_request, string i_community)
        {
            var generatedMsg = new SnmpV1Message(i_community, Encoding.UTF8);

            generatedMsg.RegisterPdu(i_request);
            var receivedMsg = sendUnicast(i_target, generatedMsg);

            if (receivedMsg == null)
                return null;

            return receivedMsg.Pdu as Message.Pdu.GetResponse;
        }

        #endregion

    }
}
