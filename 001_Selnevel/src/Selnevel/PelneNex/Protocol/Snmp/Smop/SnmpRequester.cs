/*
 * Turns dotted string OIDs into SNMP Get, GetNext and Set requests and shapes the agent's replies,
 * leaving the transport to subclasses through three abstract template methods. Each public
 * operation converts its OIDs to uint arrays and builds a request PDU. It passes that PDU to
 * GetTemplate, GetTemplateAsync or SetTemplate and reduces the reply to varbinds, a ResponseOid
 * carrying the error status, or null or an empty array on failure. Walks are built from repeated
 * GetNext requests. WalkThrough first keeps only the starting columns that stay under their roots,
 * then the private walk loop steps all columns together, keeping rows whose last components agree
 * and realigning the columns when they differ. The sync and async variants follow the same steps.
 */
using Selnevel.PelneNex.Protocol.Snmp.Message;
using static Selnevel.PelneNex.Protocol.Snmp.Message.Constants;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    /// <summary>
    /// SNMP request base class.
    /// </summary>
    public abstract class SnmpRequester
    {
        // protected
        protected abstract GetResponse GetTemplate(IPAddress i_target, AbstractPdu i_request, uint[][] i_oids);

        /// <summary>
        /// The async counterpart of GetTemplate; every async public method goes through it, and the
        /// PDU passed in (a GetRequest or a GetNextRequest) decides which operation is sent, so an
        /// implementation must send whatever PDU it is given.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<GetResponse> GetTemplateAsync(IPAddress i_target, AbstractPdu i_request, uint[][] i_oids);

        /// <summary>
        /// Receives parallel arrays: i_types[k] and i_data[k] describe the value for i_oids[k];
        /// addVarBind shows how such pairs become varbinds.
        /// </summary>
        protected abstract GetResponse SetTemplate(IPAddress i_target, AbstractPdu i_request, uint[][] i_oids, int[] i_types, byte[][] i_data);

        /// <summary>
        /// Send Get request.
        /// </summary>
        public AbstractVarBind[] Get(IPAddress i_target, string[] i_oids)
        {
            var request = new GetRequest();
            uint[][] oids = StringOidsToUintOids(i_oids);

            // A null reply and any status other than NoError both give null, so the caller sees no
            // status in either case; GetOne keeps the status instead.
            GetResponse response = GetTemplate(i_target, request, oids);
            if (response != null && response.ErrorStatus == ErrorStatus.NoError)
            {
                return response.GetVarBindList();
            }
            return null;
        }

        /// <summary>
        /// Send Get request asynchronously.
        /// </summary>
        public async System.Threading.Tasks.Task<AbstractVarBind[]> GetAsync(IPAddress i_target, string[] i_oids)
        {
            var request = new GetRequest();
            uint[][] oids = StringOidsToUintOids(i_oids);

            GetResponse response = await GetTemplateAsync(i_target, request, oids);
            if (response != null && response.ErrorStatus == ErrorStatus.NoError)
            {
                return response.GetVarBindList();
            }
            return null;
        }

        /// <summary>
        /// Send Get request.
        /// </summary>
        /// <param name="i_target">target ip</param>
        /// <param name="i_oid">oid</param>
        /// <param name="i_name">name</param>
        /// <returns></returns>
        public ResponseOid GetOne(IPAddress i_target, string i_oid, string i_name)
        {
            var request = new GetRequest();
            uint[][] oids = StringOidsToUintOids(new string[] { i_oid });

            GetResponse response = GetTemplate(i_target, request, oids);
            if (response != null)
            {
                if (response.ErrorStatus == ErrorStatus.NoError)
                {
                    AbstractVarBind[] varbinds = response.GetVarBindList();
                    // Only the first varbind is used because exactly one OID was requested.
                    return new ResponseOid(i_name, varbinds[0]);
                }
                else if (ErrorStatus.NoSuchName == response.ErrorStatus)
                {
                    // A missing object gets TypeOfNoSuchName in the third argument, setting it apart
                    // from other errors, which get 0.
                    return new ResponseOid(i_name, i_oid, ResponseOid.TypeOfNoSuchName, null, (SmopResponse.ErrorStatus)response.ErrorStatus);
                }
                else
                {
                    // The error status is cast by numeric value into SmopResponse.ErrorStatus,
                    // which relies on both enums sharing the SNMP numbering.
                    return new ResponseOid(i_name, i_oid, 0, null, (SmopResponse.ErrorStatus)response.ErrorStatus);
                }
            }
            return null;
        }

        /// <summary>
        /// Send Get request.
        /// </summary>
        /// <param name="i_target">target ip</param>
        /// <param name="i_oid">oid</param>
        /// <param name="i_name">name</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<ResponseOid> GetOneAsync(IPAddress i_target, string i_oid, string i_name)
        {
            var request = new GetRequest();
            uint[][] oids = StringOidsToUintOids(new string[] { i_oid });

            GetResponse response = await GetTemplateAsync(i_target, request, oids);
            if (response != null)
            {
                if (response.ErrorStatus == ErrorStatus.NoError)
                {
                    AbstractVarBind[] varbinds = response.GetVarBindList();
                    return new ResponseOid(i_name, varbinds[0]);
                }
                else if (ErrorStatus.NoSuchName == response.ErrorStatus)
                {
                    // As in GetOne, a missing object is marked with TypeOfNoSuchName, while every
                    // other error gets 0.
                    return new ResponseOid(i_name, i_oid, ResponseOid.TypeOfNoSuchName, null, (SmopResponse.ErrorStatus)response.ErrorStatus);
                }
                else
                {
                    return new ResponseOid(i_name, i_oid, 0, null, (SmopResponse.ErrorStatus)response.ErrorStatus);
                }
            }
            return null;
        }

        /// <summary>
        /// Send Set request.
        /// </summary>
        /// <param name="i_target">target ip</param>
        /// <param name="i_oids">oids</param>
        /// <param name="i_types">types</param>
        /// <param name="i_data">data</param>
        /// <param name="o_response">response</param>
        /// <returns>AbstractVarBind[] if succeeded</returns>
        public AbstractVarBind[] Set(IPAddress i_target, string[] i_oids, string[] i_types, byte[][] i_data, ref SmopResponse o_response)
        {
            var request = new SetRequest();
            uint[][] oids = StringOidsToUintOids(i_oids);
            // Each type arrives as a decimal string and is parsed to the integer value of
            // SnmpSetRequest.VarBindType; int.Parse throws FormatException for non-numeric text.
            int[] types = Array.ConvertAll(i_types, value => int.Parse(value));

            GetResponse response = SetTemplate(i_target, request, oids, types, i_data);
            if (response != null)
            {
                // Status is written only when a reply arrived, so on a null reply o_response keeps
                // whatever status it already had; o_response must be non-null whenever a reply
                // comes back.
                o_response.Status = (SmopResponse.ErrorStatus)response.ErrorStatus;
            }

            if (response != null && response.ErrorStatus == ErrorStatus.NoError)
            {
                return response.GetVarBindList();
            }
            return null;
        }

        /// <summary>
        /// Send Set request.
        /// </summary>
        /// <param name="i_target">target ip</param>
        /// <param name="i_oid">oids</param>
        /// <param name="i_name">name</param>
        /// <param name="i_type">types</param>
        /// <param name="i_data">data</param>
        /// <param name="o_response">response</param>
        /// <returns>AbstractVarBind[] if succeeded</returns>
        public ResponseOid SetOne(IPAddress i_target, string i_oid, string i_name, int i_type, byte[] i_data, ref SmopResponse o_response)
        {
            var request = new SetRequest();
            uint[][] oids = StringOidsToUintOids(new string[] { i_oid });
            // The single value is wrapped into one-element arrays so SetTemplate receives the same
            // parallel-array shape as in Set.
            var types = new int[] { i_type };
            var data = new byte[][] { i_data };

            GetResponse response = SetTemplate(i_target, request, oids, types, data);
            if (response != null)
            {
                o_response.Status = (SmopResponse.ErrorStatus)response.ErrorStatus;
                if (response.ErrorStatus == ErrorStatus.NoError)
                {
                    AbstractVarBind[] varbinds = response.GetVarBindList();
                    return new ResponseOid(i_name, varbinds[0]);
                }
                else
                {
                    // Unlike GetOne, NoSuchName gets no special type here; every error uses type
                    // 0.
                    return new ResponseOid(i_name, i_oid, 0, null, (SmopResponse.ErrorStatus)response.ErrorStatus);
                }
            }
            return null;
        }

        /// <summary>
        /// Send Walk request.
        /// </summary>
        /// <param name="i_target">target ip</param>
        /// <param name="i_oids">oids</param>
        /// <returns></returns>
        public AbstractVarBind[][] Walk(IPAddress i_target, string[] i_oids)
        {
            uint[][] oids = StringOidsToUintOids(i_oids);
            return walk(i_target, oids);
        }

        /// <summary>
        /// Send Walk request asynchronously.
        /// </summary>
        /// <param name="i_target">target ip</param>
        /// <param name="i_oids">oids</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<AbstractVarBind[][]> WalkAsync(IPAddress i_target, string[] i_oids)
        {
            uint[][] oids = StringOidsToUintOids(i_oids);
            return await walkAsync(i_target, oids);
        }

        /// <summary>
        /// Walks without a known first row, so the first GetNext starts from the root OIDs
        /// themselves.
        /// </summary>
        AbstractVarBind[][] walk(IPAddress i_target, uint[][] i_oids)
        {
            return walk(i_target, i_oids, null);
        }

        async System.Threading.Tasks.Task<AbstractVarBind[][]> walkAsync(IPAddress i_target, uint[][] i_oids)
        {
            return await walkAsync(i_target, i_oids, null);
        }

        /// <summary>
        /// Steps all columns together with GetNext until the request fails, the first varbind is
        /// EndOfMibView, or any column leaves its root; i_root holds one root per column, and an
        /// empty i_root returns no rows even when i_first is given.
        /// </summary>
        AbstractVarBind[][] walk(IPAddress i_target, uint[][] i_root, AbstractVarBind[] i_first)
        {
            var results = new List<AbstractVarBind[]>();

            if (i_root.Length > 0)
            {                
                // Get next oid to start walk
                uint[][] oids = i_root;
                // When the first row is already known, it becomes the first result and the walk
                // continues after its OIDs rather than from the roots.
                if (i_first != null)
                {
                    oids = VarBindListToOidList(i_first);
                    results.Add(i_first);
                }

                for(; ; )
                {
                    var request = new GetNextRequest();
                    GetResponse response = GetTemplate(i_target, request, oids);

                    if (response == null || response.ErrorStatus != ErrorStatus.NoError)
                    {
                        break;
                    }

                    var varbinds = response.GetVarBindList();
                    // Only the first varbind is checked for EndOfMibView.
                    if (varbinds[0] is EndOfMibView)
                    {
                        break;
                    }

                    // The OIDs just returned become the next request, so each GetNext continues
                    // where the previous one ended.
                    oids = VarBindListToOidList(varbinds);
                    // same subtree?
                    if (IsSubTreeOf(i_root, oids) == false)
                    {
                        break;
                    }

                    // Get Table
                    if (AreSameIndex(oids) == true)
                    {
                        // All columns agree on their last component, for example
                        // 1.3.6.1.2.1.2.2.1.2.7 and 1.3.6.1.2.1.2.2.1.3.7, so the varbinds are
                        // kept as one row.
                        results.Add(varbinds);
                    }
                    // Get Array
                    else
                    {
                        // The columns disagree, for example with last components 3 and 5: both
                        // become 4 and this row is dropped, so the next GetNext asks for entries
                        // after index 4 in every column, which pulls the lagging column forward.
                        // Because at least two distinct values exist, the maximum is at least 1
                        // and subtracting 1 cannot wrap.
                        oids = SetIndex(oids, GetMaxIndex(oids) - 1);
                    }
                }
            }

            return results.ToArray();
        }

        async System.Threading.Tasks.Task<AbstractVarBind[][]> walkAsync(IPAddress i_target, uint[][] i_root, AbstractVarBind[] i_first)
        {
            var results = new List<AbstractVarBind[]>();

            if (i_root.Length > 0)
            {
                // Get next oid to start walk
                uint[][] oids = i_root;
                if (i_first != null)
                {
                    oids = VarBindListToOidList(i_first);
                    results.Add(i_first);
                }

                for (; ; )
                {
                    var request = new GetNextRequest();
                    GetResponse response = await GetTemplateAsync(i_target, request, oids);
                    if (response == null || response.ErrorStatus != ErrorStatus.NoError)
                    {
                        break;
                    }

                    var varbinds = response.GetVarBindList();
                    if (varbinds[0] is EndOfMibView)
                    {
                        break;
                    }

                    oids = VarBindListToOidList(varbinds);
                    // same subtree?
                    if (IsSubTreeOf(i_root, oids) == false)
                    {
                        break;
                    }

                    // Get Table
                    if (AreSameIndex(oids) == true)
                    {
                        results.Add(varbinds);
                    }
                    // Get Array
                    else
                    {
                        // Realigns the columns in the same way as the synchronous walk.
                        oids = SetIndex(oids, GetMaxIndex(oids) - 1);
                    }
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Overwrites the last component of every OID array in place and returns the same outer
        /// array rather than a copy.
        /// </summary>
        uint[][] SetIndex(uint[][] i_oids, uint i_index)
        {
            foreach (var oid in i_oids)
            {
                oid[oid.Length - 1] = i_index;
            }
            return i_oids;
        }

        /// <summary>
        /// Add varbinds.
        /// </summary>
        /// <param name="io_request">request</param>
        /// <param name="i_oids">oids</param>
        /// <param name="i_types">types</param>
        /// <param name="i_data">data</param>
		protected void addVarBind(AbstractPdu io_request, uint[][] i_oids, int[] i_types, byte[][] i_data)
        {
            // index pairs each OID with the type and data at the same position, so i_types and
            // i_data must be at least as long as i_oids.
            int index = 0;
            foreach (uint[] oid in i_oids)
            {
				byte[] data = i_data[index];
				SnmpSetRequest.VarBindType type = (SnmpSetRequest.VarBindType)i_types[index];

				switch (type)
                {
                    // These types add no varbind, so the request can end up with fewer varbinds
                    // than OIDs; a value that matches no case is skipped the same way.
                    case SnmpSetRequest.VarBindType.TYPE_INVALID:
                    case SnmpSetRequest.VarBindType.NULL:
                    case SnmpSetRequest.VarBindType.ENDOFMIBVIEW:
						break;

					case SnmpSetRequest.VarBindType.INTEGER:
						// BitConverter reads the first four bytes in the machine's byte order, and
						// data shorter than four bytes throws ArgumentException.
						io_request.AddVarBind(new Integer(oid, BitConverter.ToInt32(data, 0)));
						break;

					case SnmpSetRequest.VarBindType.OCTETSTRING:
						io_request.AddVarBind(new OctetString(oid, data));
						break;

					case SnmpSetRequest.VarBindType.OBJECTIDENTIFIRE:
						// Each data byte becomes one OID component, widened from byte to uint by
						// Array.Copy, so the bytes {1, 3, 6} give 1.3.6 and no component can
						// exceed 255.
						var value = new uint[data.Length];
						Array.Copy(data, value, data.Length);
						io_request.AddVarBind(new ObjectIdentifier(oid, value));
						break;

					case SnmpSetRequest.VarBindType.IPADDRESS:
						io_request.AddVarBind(new IpAddress(oid, data));
						break;

					case SnmpSetRequest.VarBindType.COUNTER32:
						// Reads the first four bytes as an unsigned value in machine byte order;
						// the Gauge32 and TimeTicks cases below do the same.
						io_request.AddVarBind(new Counter32(oid, BitConverter.ToUInt32(data, 0)));
						break;

					case SnmpSetRequest.VarBindType.GAUGE32:
						io_request.AddVarBind(new Gauge32(oid, BitConverter.ToUInt32(data, 0)));
						break;

					case SnmpSetRequest.VarBindType.TIMETICKS:
						io_request.AddVarBind(new TimeTicks(oid, BitConverter.ToUInt32(data, 0)));
						break;

					case SnmpSetRequest.VarBindType.OPAQUE:
						io_request.AddVarBind(new Opaque(oid, data));
						break;

					case SnmpSetRequest.VarBindType.COUNTER64:
						// Reads the first eight bytes as an unsigned 64-bit value.
						io_request.AddVarBind(new Counter64(oid, BitConverter.ToUInt64(data, 0)));
						break;
				}
				// Advances for every OID, including skipped types, so the three arrays stay
				// aligned.
				index++;
			}
        }

        /// <summary>
        /// SNMP walk.
        /// </summary>
        /// <param name="target">target ip</param>
        /// <param name="i_oids">oids</param>
        /// <returns>AbstractVarBind[]</returns>
        public AbstractVarBind[][] WalkThrough(IPAddress i_target, string[] i_oids)
		{
			uint[][] oids = StringOidsToUintOids(i_oids);
			var results = new List<AbstractVarBind[]>();

			var request = new GetNextRequest();
			// This first GetNext from the given OIDs finds the first entry of each column.
			GetResponse response = GetTemplate(i_target, request, oids);
			if (response == null || response.ErrorStatus != ErrorStatus.NoError)
			{
				// A failed first request yields an empty array, not null.
				return results.ToArray();
			}

			var varbinds = response.GetVarBindList();
			// Columns whose first entry has already left their root are dropped together with that
			// entry; if the agent returned a different number of varbinds, both arrays come back
			// empty and the walk below returns no rows.
			KeyValuePair<uint[][], AbstractVarBind[]> newOidsAndVarBinds = getValidRootAndVarBinds(oids, varbinds);

			// walk adds the kept first row, then resumes after it, comparing later rows against
			// the reduced roots.
			return walk(i_target, newOidsAndVarBinds.Key, newOidsAndVarBinds.Value);
		}

        /// <summary>
        /// SNMP walk.
        /// </summary>
        /// <param name="target">target ip</param>
        /// <param name="i_oids">oids</param>
        /// <returns>AbstractVarBind[]</returns>
        public async System.Threading.Tasks.Task<AbstractVarBind[][]> WalkThroughAsync(IPAddress i_target, string[] i_oids)
        {
            uint[][] oids = StringOidsToUintOids(i_oids);
            var results = new List<AbstractVarBind[]>();

            var request = new GetNextRequest();
            GetResponse response = await GetTemplateAsync(i_target, request, oids);
            if (response == null || response.ErrorStatus != ErrorStatus.NoError)
            {
                return results.ToArray();
            }

            var varbinds = response.GetVarBindList();
            KeyValuePair<uint[][], AbstractVarBind[]> newOidsAndVarBinds = getValidRootAndVarBinds(oids, varbinds);

            return await walkAsync(i_target, newOidsAndVarBinds.Key, newOidsAndVarBinds.Value);
        }

        /// <summary>
        /// SNMP GetNext.
        /// </summary>
        /// <returns></returns>
        public AbstractVarBind[] GetNext(IPAddress i_target, string[] i_oids)
		{
			uint[][] oids = StringOidsToUintOids(i_oids);

			var request = new GetNextRequest();
			GetResponse response = GetTemplate(i_target, request, oids);
			if (response == null || response.ErrorStatus != ErrorStatus.NoError)
			{
				return null;
			}

			var varbinds = response.GetVarBindList();
			KeyValuePair<uint[][], AbstractVarBind[]> newOidsAndVarBinds = getValidRootAndVarBinds(oids, varbinds);

			// Only varbinds that stayed under their requested OID are returned, which can be an
			// empty array, while a failed request gives null.
			return newOidsAndVarBinds.Value;
		}

        /// <summary>
        /// SNMP GetNext asynchronously.
        /// </summary>
        public async System.Threading.Tasks.Task<AbstractVarBind[]> GetNextAsync(IPAddress i_target, string[] i_oids)
        {
            uint[][] oids = StringOidsToUintOids(i_oids);

            var request = new GetNextRequest();
            GetResponse response = await GetTemplateAsync(i_target, request, oids);
            if (response == null || response.ErrorStatus != ErrorStatus.NoError)
            {
                return null;
            }

            var varbinds = response.GetVarBindList();
            KeyValuePair<uint[][], AbstractVarBind[]> newOidsAndVarBinds = getValidRootAndVarBinds(oids, varbinds);

            return newOidsAndVarBinds.Value;
        }

        /// <summary>
        /// Pairs root k with returned varbind k and keeps the pair only when the varbind lies under
        /// that root; for example, roots A and B answered with A.1 and C.1 keep only A with A.1.
        /// </summary>
        KeyValuePair<uint[][], AbstractVarBind[]> getValidRootAndVarBinds(uint[][] i_root, AbstractVarBind[] i_first)
		{
			var validOids = new List<uint[]>();
			var validVarBinds = new List<AbstractVarBind>();
			uint[][] oids = VarBindListToOidList(i_first);

			// If SNMP agent supports valid root for Walk
			if (i_root.Length == oids.Length)
			{
				for (int i = 0; i < i_root.Length; i++)
				{
					if (IsSubTreeOf(i_root[i], oids[i]) == true)
					{
						validOids.Add(i_root[i]);
						validVarBinds.Add(i_first[i]);
					}
				}
			}

			return new KeyValuePair<uint[][], AbstractVarBind[]>(validOids.ToArray(), validVarBinds.ToArray());
		}

		internal static uint[][] StringOidsToUintOids(string[] i_oids)
        {
            // The OIDs are converted in input order, so result positions match i_oids; Utility
            // does the parsing.
            return (from s in i_oids select StringOidToUintOid(s)).ToArray<uint[]>();
        }

        internal static uint[] StringOidToUintOid(string i_oid)
        {
            uint[] oid;
            Utility.StringOidToUintArray(i_oid, out oid);
            return oid;
        }

        internal static uint[][] VarBindListToOidList(AbstractVarBind[] i_varbinds)
        {
            // Collects each varbind's Oid in order, so positions match the varbind list.
            return (from v in i_varbinds select v.Oid).ToArray<uint[]>();
        }

        internal static bool IsSubTreeOf(uint[][] i_roots, uint[][] i_children)
        {
            // Column counts must match, so a reply with a different number of varbinds counts as
            // leaving the subtree.
            if (i_roots.Length != i_children.Length)
                return false;
            for (int i = 0; i < i_roots.Length; i++)
            {
                if (IsSubTreeOf(i_roots[i], i_children[i]) == false)
                {
                    return false;
                }
            }
            return true;
        }

        internal static bool IsSubTreeOf(uint[] i_root, uint[] i_leaf)
        {
            // The number of i_leaf components must be more than the i_root's.
            if (i_leaf.Length <= i_root.Length)
                return false;
            for (int i = 0; i < i_root.Length; i++)
            {
                // Compare the values of each i_root and i_leaf component.
                if (i_root[i] != i_leaf[i])
                    return false;
            }
            return true;
        }

        // are all oids at the tail same?
        internal static bool AreSameIndex(uint[][] i_oids)
        {
            // Returns true only when exactly one distinct last component exists; an empty list
            // gives a count of zero and returns false.
            var distinct = (from o in i_oids select o[o.Length - 1]).Distinct();
            return distinct.Count<uint>() == 1;
        }

        internal static uint GetMaxIndex(uint[][] i_oids)
        {
            // Max throws on an empty sequence; walk calls this only after AreSameIndex has found
            // two or more distinct values.
            return (from o in i_oids select o[o.Length - 1]).Max();
        }
    }
}
