using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Pdu {
	/// <summary>
	/// Holds the variable bindings shared by every PDU type; the list starts empty and is never
	/// null unless a constructor is given null.
	/// </summary>
	public abstract class AbstractPdus : ITlvConvertable, ICloneable {
		protected IList<AbstractVarBind> m_varBindList = new List<AbstractVarBind>();

		/// <summary>
		/// One generator for all PDUs, so PDUs built in quick succession get different request IDs.
		/// </summary>
		protected static readonly Random s_requestIdRandom = new Random();

		public AbstractVarBind[] GetVarBindList() {
			// Returns a copy of the list so callers cannot add or remove bindings, though the
			// bindings themselves are shared.
			AbstractVarBind[] varBindList = new AbstractVarBind[this.m_varBindList.Count];
			this.m_varBindList.CopyTo(varBindList, 0);

			return varBindList;
		}

		/// <summary>
		/// PDUの長さを取得する。
		/// </summary>
		/// <returns>PDUの長さ</returns>
		public Int32 GetLentghInByteArray() {
			// Builds the whole encoding each call just to measure it.
			return this.ToTlv().GetLentghInByteArray();
		}

		public void AddVarBind(AbstractVarBind i_varBind) {
			this.m_varBindList.Add(i_varBind);
		}

		public abstract ITlvComponent ToTlv();

		public abstract object Clone();
	}
}
