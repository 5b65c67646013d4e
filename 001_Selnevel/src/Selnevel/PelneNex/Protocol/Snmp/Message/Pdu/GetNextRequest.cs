/*
 * Holds a request PDU's request ID, error status, error index and variable bindings, all kept in
 * AbstractPdu, and turns them into a TLV tree under a GetNextRequestPdu node. Clone and ToTlv both
 * read the bindings through GetVarBindList, which returns an array snapshot, so a binding added
 * later shows up in neither result.
 */
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Integer = Selnevel.PelneNex.Protocol.Snmp.Tlv.Integer;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Pdu {
	public class GetNextRequest : AbstractPdu {
		/// <summary>
		/// Takes a request ID from the random generator that all PDUs share, under its lock, so the
		/// ID is never negative; error status and index keep their zero defaults.
		/// </summary>
		public GetNextRequest()
			: base() {}

		public GetNextRequest(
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
		public GetNextRequest(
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
			// The new list holds the same binding objects, so adding bindings to the copy leaves
			// this PDU's list unchanged, but the bindings themselves are shared.
			return new GetNextRequest(
				this.RequestId,
				this.ErrorStatus,
				this.ErrorIndex,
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
			GetNextRequestPdu	pdu			= null;
			Integer				requestId	= null;
			Integer				status		= null;
			Integer				index		= null;
			Sequence			varBindList	= null;

			pdu	 = new GetNextRequestPdu();

			requestId	= new Integer(this.RequestId);
			status		= new Integer((System.Int32)this.ErrorStatus);
			index		= new Integer(this.ErrorIndex);
			varBindList	= new Sequence();
			AbstractVarBind[] allVarBindList	= this.GetVarBindList();

            // The children go in as request ID, status, index and then bindings, and this order
            // sets the encoded field order; the bindings Sequence is added even when it is empty.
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
