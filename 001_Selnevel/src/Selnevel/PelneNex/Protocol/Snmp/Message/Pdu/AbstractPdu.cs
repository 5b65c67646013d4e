using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Pdu {
	/// <summary>
	/// Base for PDUs carrying request ID, error status and error index ahead of the variable
	/// bindings.
	/// </summary>
	public abstract class AbstractPdu : AbstractPdus {
		/// <summary>
		/// Request ID
		/// </summary>
		private Int32 m_requestId;

		/// <summary>
		/// Error status flag
		/// </summary>
		private Constants.ErrorStatus m_errorStatus;

		/// <summary>
		/// Error index.
		/// </summary>
		private Int32 m_errorIndex;

		/// <summary>
		/// Request ID
		/// </summary>
		public Int32 RequestId {
			get { return m_requestId; }
		}

		/// <summary>
		/// Error status.
		/// </summary>
		public Constants.ErrorStatus ErrorStatus {
			get { return m_errorStatus; }
		}

		/// <summary>
		/// Error index.
		/// </summary>
		public Int32 ErrorIndex {
			get { return m_errorIndex; }
		}

		public AbstractPdu() {
			// Next() is never negative.
			lock (s_requestIdRandom) this.m_requestId = s_requestIdRandom.Next();
		}

		public AbstractPdu(
			Int32 i_requestId
		) {
			this.m_requestId = i_requestId;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="i_requestId">Request ID</param>
		/// <param name="i_errorStatus">Error status</param>
		/// <param name="i_errorIndex">Error index.</param>
		/// <param name="i_varBindList">VarBind List.</param>
		public AbstractPdu(
			Int32 i_requestId,
			Constants.ErrorStatus i_errorStatus,
			Int32 i_errorIndex,
			IList<AbstractVarBind> i_varBindList
		) {
			this.m_requestId = i_requestId;
			this.m_errorStatus = i_errorStatus;
			this.m_errorIndex = i_errorIndex;
			// The list is stored, not copied, so later changes by the caller show up in this PDU.
			this.m_varBindList = i_varBindList;
		}
	}
}
