/*
 * Holds a request ID, error status, error index and variable bindings in AbstractPdu and turns
 * them into a TLV tree whose root is a SetRequestPdu node. The four-argument constructor keeps the
 * caller's list object, so later changes made through that list or through AddVarBind are visible
 * on both sides, while Clone gives the copy its own list.
 */
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Integer = Selnevel.PelneNex.Protocol.Snmp.Tlv.Integer;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Pdu {
	public class SetRequest : AbstractPdu {
		public SetRequest()
			: base() {}

		/// <summary>
		/// Uses the given ID without change; status and index default to zero and the bindings to
		/// an empty list.
		/// </summary>
		public SetRequest(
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
		public SetRequest(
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
			// A new list with the same binding objects separates the copy's list from this one.
			return new SetRequest(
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
			SetRequestPdu	pdu			= null;
			Integer			requestId	= null;
			Integer			status		= null;
			Integer			index		= null;
			Sequence		varBindList	= null;

			pdu	 = new SetRequestPdu();

			requestId	= new Integer(this.RequestId);
			// The status enum is written as its integer value, next to the plain integer error
			// index.
			status		= new Integer((System.Int32)this.ErrorStatus);
			index		= new Integer(this.ErrorIndex);
			varBindList	= new Sequence();
			AbstractVarBind[] allVarBindList	= this.GetVarBindList();

            pdu.Add(requestId);
            pdu.Add(status);
            pdu.Add(index);

            // Each binding builds its own TLV; these go into one Sequence in list order, added as
            // the last child.
            for (int i = 0; i < allVarBindList.Length; i++) {
                varBindList.Add(allVarBindList[i].ToTlv());
            }
            pdu.Add(varBindList);

            return pdu;
        }
    }
}
