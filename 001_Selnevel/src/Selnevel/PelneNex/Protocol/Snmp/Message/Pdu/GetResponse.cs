/*
 * Wraps a response's request ID, error status, error index and variable bindings, all held by
 * AbstractPdu, and converts them into a TLV tree with a GetResponsePdu node as root. Here the
 * status and index carry meaning, so they are passed through the four-argument constructor and
 * written out as integers, with the bindings always last.
 */
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Integer = Selnevel.PelneNex.Protocol.Snmp.Tlv.Integer;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Pdu {
	public class GetResponse : AbstractPdu {
		/// <summary>
		/// With no arguments the request ID comes from the shared random generator and is never
		/// negative, while status and index stay at zero.
		/// </summary>
		public GetResponse()
			: base() { }

		public GetResponse(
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
		public GetResponse(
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
			// Status, index and ID are copied by value; the binding list is new but holds the same
			// binding objects as this response.
			return new GetResponse(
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
			GetResponsePdu	pdu			= null;
			Integer			requestId	= null;
			Integer			status		= null;
			Integer			index		= null;
			Sequence		varBindList	= null;

			pdu	 = new GetResponsePdu();

			requestId	= new Integer(this.RequestId);
			status		= new Integer((System.Int32)this.ErrorStatus);
			index		= new Integer(this.ErrorIndex);
			varBindList	= new Sequence();
			AbstractVarBind[] allVarBindList	= this.GetVarBindList();

            pdu.Add(requestId);
            pdu.Add(status);
            pdu.Add(index);

            // Bindings are converted one by one in list order into a single Sequence, which
            // becomes the fourth child; an empty list still yields an empty Sequence.
            for (int i = 0; i < allVarBindList.Length; i++) {
                varBindList.Add(allVarBindList[i].ToTlv());
            }
            pdu.Add(varBindList);

            return pdu;
        }
    }
}
