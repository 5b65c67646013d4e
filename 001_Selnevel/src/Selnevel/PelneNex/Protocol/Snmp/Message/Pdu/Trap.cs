/*
 * Holds the fields of a trap that has no request ID or error fields: an enterprise object
 * identifier, an agent address, generic and specific trap codes and a time stamp, plus variable
 * bindings, and turns them into a TLV tree under a TrapPdu node. Both arrays are copied on the way
 * in and on the way out, so no caller ever holds the arrays this object keeps.
 */
using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Integer = Selnevel.PelneNex.Protocol.Snmp.Tlv.Integer;
using IpAddress = Selnevel.PelneNex.Protocol.Snmp.Tlv.IpAddress;
using ObjectIdentifier = Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier;
using TimeTicks = Selnevel.PelneNex.Protocol.Snmp.Tlv.TimeTicks;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Pdu {
	public class Trap : AbstractPdus {
		private UInt32[] m_enterprise;

		private Byte[] m_agentAddr;

		private Constants.GenericTrap m_genericTrap;

		private Int32 m_specificTrap;

		private UInt32 m_timeStamp;

		public UInt32[] Enterprise {
			get { return (UInt32[])m_enterprise.Clone(); }
		}

		public Byte[] AgentAddr {
			get { return (Byte[])m_agentAddr.Clone(); }
		}

		public Constants.GenericTrap GenericTrap {
			get { return m_genericTrap; }
		}

		public Int32 SpecificTrap {
			get { return m_specificTrap; }
		}

		public UInt32 TimeStamp {
			get { return m_timeStamp; }
		}

		public Trap(
			UInt32[] i_enterprise,
			Byte[] i_agentAddr,
			Constants.GenericTrap i_genericTrap,
			Int32 i_specificTrap,
			UInt32 i_timeStamp
		) {
			// Copying here means that a caller changing its own array later does not alter the
			// trap; a null array fails at this point with a NullReferenceException.
			this.m_enterprise		= (UInt32[])i_enterprise.Clone();
			this.m_agentAddr		= (Byte[])i_agentAddr.Clone();
			this.m_genericTrap		= i_genericTrap;
			this.m_specificTrap		= i_specificTrap;
			this.m_timeStamp		= i_timeStamp;
		}

		public Trap(
			UInt32[] i_enterprise,
			Byte[] i_agentAddr,
			Constants.GenericTrap i_genericTrap,
			Int32 i_specificTrap,
			UInt32 i_timeStamp,
			IList<AbstractVarBind> i_varBindList
		) {
			this.m_enterprise		= (UInt32[])i_enterprise.Clone();
			this.m_agentAddr		= (Byte[])i_agentAddr.Clone();
			this.m_genericTrap		= i_genericTrap;
			this.m_specificTrap		= i_specificTrap;
			this.m_timeStamp		= i_timeStamp;
			// The caller's list is stored without copying, so bindings added to it later, by the
			// caller or through AddVarBind, show up in both places.
			this.m_varBindList		= i_varBindList;
		}

		/// <summary>
		/// クローンを複製する。
		/// </summary>
		/// <returns>複製されたインスタンス</returns>
		public override object Clone() {
			// The constructor copies the arrays again, so the new trap shares no array with this
			// one; its binding list is new but holds the same binding objects.
			return new Trap(
				this.m_enterprise,
				(Byte[])this.m_agentAddr.Clone(),
				this.m_genericTrap,
				this.m_specificTrap,
				this.m_timeStamp,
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
			TrapPdu					pdu						= null;
			ObjectIdentifier		enterpriseOfObjectIdentifier
				= null;
			IpAddress				agentAddrOfIpAddress	= null;
			Integer					genericTrapOfInteger	= null;
			Integer					specificTrapOfInteger	= null;
			TimeTicks				timeStampOfTimeTicks	= null;
			Sequence				varBindList				= null;

			pdu = new TrapPdu();

			enterpriseOfObjectIdentifier
				= new ObjectIdentifier(this.Enterprise);
			// Enterprise and AgentAddr return fresh copies, so the TLV objects never receive this
			// trap's own arrays.
			agentAddrOfIpAddress = new IpAddress(this.AgentAddr);
			genericTrapOfInteger
				= new Integer((Int32)this.GenericTrap);
			specificTrapOfInteger = new Integer(this.SpecificTrap);
			timeStampOfTimeTicks = new TimeTicks(this.TimeStamp);
			varBindList	= new Sequence();
			AbstractVarBind[] allVarBindList	= this.GetVarBindList();
			
			// The five header fields go in before the bindings Sequence, and their order sets the
			// encoded layout.
			pdu.Add(enterpriseOfObjectIdentifier);
			pdu.Add(agentAddrOfIpAddress);
			pdu.Add(genericTrapOfInteger);
			pdu.Add(specificTrapOfInteger);
			pdu.Add(timeStampOfTimeTicks);

			for(Int32 idx = 0; idx < allVarBindList.Length; ++idx) {
				varBindList.Add(allVarBindList[idx].ToTlv());
			}
			pdu.Add(varBindList);

			return pdu;
		}
	}
}
