/*
 * Stores a request ID, error status, error index and variable bindings in AbstractPdu and converts
 * them into a TLV tree under a ReportPdu node. The conversion reads every value again on each
 * call, so calling ToTlv after AddVarBind includes the new binding, and Clone copies the list so
 * that later additions to the copy stay apart from this PDU.
 */
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Integer = Selnevel.PelneNex.Protocol.Snmp.Tlv.Integer;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Pdu {
	public class Report : AbstractPdu {
		/// <summary>
		/// A request ID drawn from the shared random generator is used, which is never negative.
		/// </summary>
		public Report()
			: base() {}

		public Report(
			System.Int32 i_requestId
		)
			: base(i_requestId) {}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="i_requestId">Request ID</param>
		/// <param name="i_errorStatus">Error status</param>
		/// <param name="i_errorIndex">Error index.</param>
		/// <param name="i_varBindList">VarBind List.</param>
		public Report(
			System.Int32 i_requestId,
			Constants.ErrorStatus i_errorStatus,
			System.Int32 i_errorIndex,
			IList<AbstractVarBind> i_varBindList
		)
			: base(
				i_requestId,
				i_errorStatus,
				i_errorIndex, 
				i_varBindList
			) {
		}
	
		/// <summary>
		/// クローンを複製する。
		/// </summary>
		/// <returns>複製されたインスタンス</returns>
		public override object Clone() {
			// Only the list is new; the binding objects are shared by both reports.
			return new Report(
				this.RequestId,
				this.ErrorStatus,
				this.ErrorIndex,
				new List<AbstractVarBind>(
					this.GetVarBindList()
				)
			);
		}

		/// <summary>
		/// Status is written as the enum's integer value; the four children are added in the order
		/// ID, status, index, bindings.
		/// </summary>
		public override ITlvComponent ToTlv() {
			ReportPdu			pdu			= null;
			Integer				requestId	= null;
			Integer				status		= null;
			Integer				index		= null;
			Sequence			varBindList	= null;

			pdu	 = new ReportPdu();

			requestId	= new Integer(this.RequestId);
			status		= new Integer((System.Int32)this.ErrorStatus);
			index		= new Integer(this.ErrorIndex);
			varBindList	= new Sequence();
			AbstractVarBind[] allVarBindList	= this.GetVarBindList();

            pdu.Add(requestId);
            pdu.Add(status);
            pdu.Add(index);

            for (int i = 0; i < allVarBindList.Length; i++) {
                varBindList.Add(allVarBindList[i].ToTlv());
            }
            pdu.Add(varBindList);

            return pdu;
        }
    }
}
