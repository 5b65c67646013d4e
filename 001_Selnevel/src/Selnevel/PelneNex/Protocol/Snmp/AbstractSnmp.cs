using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using Selnevel.PelneNex.Protocol.Snmp.Message;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Communication;
using Selnevel.PelneNex.Protocol.Snmp.Message.Factory;

namespace Selnevel.PelneNex.Protocol.Snmp
{
    /// <summary>
    /// Sends encoded messages to UDP port 161. Only argument checks throw. Network and decode
    /// failures become null or are skipped.
    /// </summary>
    public abstract class AbstractSnmp
    {
        protected delegate void BroadcastCallback(IPAddress i_ipAddress, ISnmpMessage i_snmpMessage);
        protected BroadcastCallback m_internalCallback;

        /// <summary>
        /// Returns null on timeout, on an empty reply and on any send or decode failure. i_maxRetry
        /// must be 0 or more.
        /// </summary>
        protected ISnmpMessage sendUnicast(IPAddress i_dstIpAddress,
            ISnmpMessage i_message, Int32 i_timeoutMillisec,
            int i_maxRetry)
        {
            //Checks arguments
            if (i_dstIpAddress == null) { throw new ArgumentNullException(); }
            if (i_message == null) { throw new ArgumentNullException(); }
            if (i_maxRetry < 0) { throw new ArgumentOutOfRangeException(); }

            // Encoded before the try, so an encoding exception still reaches the caller.
            byte[] sentBytes = i_message.ToByteArray();

            try
            {
                //Sends a datagram
                byte[] receivedBytes = new Unicast().SendMessage((Int32)Constants.DEFAULT_SOURCE_PORT,
                    (Int32)Constants.SNMP_PORT,
                    i_dstIpAddress, sentBytes, i_timeoutMillisec, i_maxRetry);

                if (receivedBytes == null)
                {
                    return null;
                }
                else
                {
                    if (receivedBytes.Length == 0)
                    {
                        return null;
                    }
                    else
                    {
                        return new SnmpMessageFactory().Create(receivedBytes);
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gathers replies for the whole timeout. A send failure gives an empty list. Each null,
        /// empty or undecodable reply is skipped on its own, so one bad reply does not drop the
        /// rest.
        /// </summary>
        protected List<KeyValuePair<IPAddress, ISnmpMessage>> sendBroadcast(IPAddress i_dstGroupAddress,
            ISnmpMessage i_message, Int32 i_timeoutMillisec)
        {
            //Checks arguments
            if (i_dstGroupAddress == null) { throw new System.ArgumentNullException(); }
            if (i_message == null) { throw new System.ArgumentNullException(); }

            List<KeyValuePair<IPAddress, ISnmpMessage>> responseList = new List<KeyValuePair<IPAddress, ISnmpMessage>>();
            byte[] sentBytes = i_message.ToByteArray();
            Broadcast broadcast = new Broadcast();

            List<KeyValuePair<IPAddress, byte[]>> responses;
            try
            {
                responses = broadcast.SendMessage((Int32)Constants.DEFAULT_SOURCE_PORT, (Int32)Constants.SNMP_PORT,
                    i_dstGroupAddress, sentBytes, i_timeoutMillisec);
            }
            catch
            {
                responses = new List<KeyValuePair<IPAddress, byte[]>>();
            }

            ISnmpMessageFactory factory = new SnmpMessageFactory();
            foreach (KeyValuePair<IPAddress, byte[]> response in responses)
            {
                try
                {
                    if (response.Value != null)
                    {
                        if (response.Value.Length != 0)
                        {
                            ISnmpMessage receivedMessage = factory.Create(response.Value);
                            responseList.Add(new KeyValuePair<IPAddress, ISnmpMessage>(response.Key, receivedMessage));
                        }
                    }
                }
                catch
                {
                    continue;
                }
            }

            return responseList;
        }

        /// <summary>
        /// Like the overload above, but also hands each reply to i_callback as it arrives, and
        /// still returns the full list.
        /// </summary>
        protected List<KeyValuePair<IPAddress, ISnmpMessage>> sendBroadcast(IPAddress i_dstGroupAddress,
            ISnmpMessage i_message, Int32 i_timeoutMillisec, BroadcastCallback i_callback)
        {
            //Checks arguments
            if (i_dstGroupAddress == null) { throw new ArgumentNullException(); }
            if (i_message == null) { throw new ArgumentNullException(); }
            if (i_callback == null) { throw new ArgumentNullException(); }

            // Held in a field, so a later call on the same instance replaces the callback.
            m_internalCallback = i_callback;

            List<KeyValuePair<IPAddress, ISnmpMessage>> responseList = new List<KeyValuePair<IPAddress, ISnmpMessage>>();
            byte[] sentBytes = i_message.ToByteArray();
            Broadcast broadcast = new Broadcast();

            List<KeyValuePair<IPAddress, byte[]>> responses;
            try
            {
                responses = broadcast.SendMessage((Int32)Constants.DEFAULT_SOURCE_PORT, (Int32)Constants.SNMP_PORT,
                    i_dstGroupAddress, sentBytes, i_timeoutMillisec, broadcastCallback);
            }
            catch
            {
                responses = new List<KeyValuePair<IPAddress, byte[]>>();
            }

            ISnmpMessageFactory factory = new SnmpMessageFactory();
            foreach (KeyValuePair<IPAddress, byte[]> response in responses)
            {
                try
                {
                    if (response.Value != null)
                    {
                        if (response.Value.Length != 0)
                        {
                            ISnmpMessage receivedMessage = factory.Create(response.Value);
                            responseList.Add(new KeyValuePair<IPAddress, ISnmpMessage>(response.Key, receivedMessage));
                        }
                    }
                }
                catch
                {
                    continue;
                }
            }

            return responseList;
        }

        private void broadcastCallback(IPAddress i_ipAddress, byte[] i_receivedBytes)
        {
            // Decode and callback exceptions are swallowed so they never propagate back into
            // Broadcast.SendMessage.
            if ((i_receivedBytes == null) || (m_internalCallback == null)) { return; }

            ISnmpMessageFactory factory = new SnmpMessageFactory();
            try
            {
                if (i_receivedBytes != null)
                {
                    if (i_receivedBytes.Length != 0)
                    {
                        ISnmpMessage receivedMessage = factory.Create(i_receivedBytes);
                        m_internalCallback(i_ipAddress, receivedMessage);
                    }
                }
            }
            catch
            {
                return;
            }
        }

    }
}
