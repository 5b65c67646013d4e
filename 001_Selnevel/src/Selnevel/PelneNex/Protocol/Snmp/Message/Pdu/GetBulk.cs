using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Integer = Selnevel.PelneNex.Protocol.Snmp.Tlv.Integer;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Pdu {
	/// <summary>
	/// The get-bulk PDU puts non-repeaters and max-repetitions where other PDUs have error status
	/// and error index.
	/// </summary>
	public class GetBulk : AbstractPdus {
		/// <summary>
		/// Request ID
		/// </summary>
		private Int32 m_requestId;

		/// <summary>
		/// Non repeaters.
		/// </summary>
		private Int32 m_nonRepeaters;

		/// <summary>
		/// Max repetitions.
		/// </summary>
		private Int32 m_maxRepititions;

		/// <summary>
		/// Request ID
		/// </summary>
		public Int32 RequestId {
			get { return m_requestId; }
		}

		/// <summary>
		/// Non repeaters.
		/// </summary>
		public Int32 NonRepeaters {
			get { return m_nonRepeaters; }
		}

		/// <summary>
		/// Max repetitions.
		/// </summary>
		public Int32 MaxRepititions {
			get { return m_maxRepititions; }
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public GetBulk(
			Int32 i_nonRepeaters,
			Int32 i_maxRepititions
		) {
			lock (s_requestIdRandom) this.m_requestId = s_requestIdRandom.Next();
			this.m_nonRepeaters = i_nonRepeaters;
			this.m_maxRepititions = i_maxRepititions;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="i_requestId">Request ID</param>
		/// <param name="i_nonRepeaters">Non repeaters.</param>
		/// <param name="i_maxRepititions">Max repetitions.</param>
		public GetBulk(
			Int32 i_requestId,
			Int32 i_nonRepeaters,
			Int32 i_maxRepititions
		) {
			this.m_requestId = i_requestId;
			this.m_nonRepeaters = i_nonRepeaters;
			this.m_maxRepititions = i_maxRepititions;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="i_requestId">Request ID</param>
		/// <param name="i_nonRepeaters">Non repeaters.</param>
		/// <param name="i_maxRepititions">Max repetitions.</param>
		/// <param name="i_varBindList">VarBind List.</param>
		public GetBulk(
			Int32 i_requestId,
			Int32 i_nonRepeaters,
			Int32 i_maxRepititions,
			IList<AbstractVarBind> i_varBindList
		) {
			this.m_requestId = i_requestId;
			this.m_nonRepeaters = i_nonRepeaters;
			this.m_maxRepititions = i_maxRepititions;
			// Stored by reference; the caller's list stays linked to this PDU.
			this.m_varBindList = i_varBindList;
		}

		/// <summary>
		/// クローンを複製する。
		/// </summary>
		/// <returns>複製されたインスタンス</returns>
		public override object Clone() {
			// Clone gets its own list but shares the binding objects.
			return new GetBulk(
				this.m_requestId,
				this.m_nonRepeaters,
				this.m_maxRepititions,
				new List<AbstractVarBind>(
					this.GetVarBindList()
				)
			);
		}

		/// <summary>
		/// BaseTypeに変換する。
		/// </summary>
		/// <returns>BaseTypeに変換した値</returns>
		public override ITlvComponent ToTlv() {
			GetBulkPdu pdu = new GetBulkPdu();
			Integer requestId = new Integer(this.RequestId);
			Integer nonRepeaters = new Integer(this.NonRepeaters);
			Integer maxRepititions = new Integer(this.MaxRepititions);
			Sequence varBindList = new Sequence();
			AbstractVarBind[] allVarBindList = this.GetVarBindList();

			// Order is fixed by the encoding: request ID, non-repeaters, max-repetitions, then the
			// binding sequence.
			pdu.Add(requestId);
			pdu.Add(nonRepeaters);
			pdu.Add(maxRepititions);

			for(Int32 idx = 0; idx < allVarBindList.Length; ++idx) {
				varBindList.Add(allVarBindList[idx].ToTlv());
			}
			// The binding sequence is added even when empty.
			pdu.Add(varBindList);

			return pdu;
		}
	}
}
