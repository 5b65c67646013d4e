using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;

namespace Selnevel.PelneNex.Protocol.Snmp
{
    /// <summary>
    /// Fields are set once in the constructor and only exposed through getters.
    /// </summary>
    public class SnmpGetResponse
    {
        private IPAddress m_responseSource;
        private Constants.SnmpErrorStatus m_errorStatus;
        private int m_errorIndex;
        private List<SnmpVarBind> m_varBindList;

        public IPAddress ResponseSource
        {
            get { return m_responseSource; }
        }

        public Constants.SnmpErrorStatus ErrorStatus
        {
            get { return m_errorStatus; }
        }

        public int ErrorIndex
        {
            get { return m_errorIndex; }
        }

        public IList<SnmpVarBind> VarBindList
        {
            get
            {
                // A new read-only view on each access, over the same internal list, so callers
                // cannot change it.
                return new ReadOnlyCollection<SnmpVarBind>(m_varBindList);
            }
        }

        internal SnmpGetResponse(IPAddress i_responseSource,
            Constants.SnmpErrorStatus i_errorStatus, int i_errorIndex,
            List<SnmpVarBind> i_varBindList)
        {
            m_responseSource = i_responseSource;
            m_errorStatus = i_errorStatus;
            m_errorIndex = i_errorIndex;
            // Copies the caller's list, so later changes to it do not alter this response.
            m_varBindList = new List<SnmpVarBind>(i_varBindList);
        }
    }
}
