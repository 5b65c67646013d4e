/*
 * Holds SNMP query results in serializable data-contract types. ResponseOid is built from a
 * varbind by taking its last TLV component, stripping the tag byte and length header, and keeping
 * only the raw value bytes with their type tag. Those bytes are decoded on demand by GetValue
 * according to the SMI type, and GetValueAsString and ToString build text on top of it.
 * ResponseWalk groups rows of ResponseOid results under one name and can look an entry up by name.
 * ResponseWithParams pairs a response with the parameters it came with.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop {
    [ Serializable ]
    [ DataContract ]
    public class ResponseOid {
        [ DataMember ]
        public string Name { get; set; }
        [ DataMember ]
        public string Oid { get; set; }
        [ DataMember ]
        public int Type { get; set; }
        [ DataMember ]
        public byte[] Data { get; set; }
        [ DataMember ]
        public SmopResponse.ErrorStatus Status { get; set; }

        public const int TypeOfNoSuchName = -1;

        /// <summary>
        /// Turns each arc into its decimal text so callers can join the arcs with dots, e.g.
        /// {1,3,6} becomes "1","3","6" and then "1.3.6".
        /// </summary>
        private string[] _convert(uint[] i_data) {
            var result = new System.Collections.Generic.List<string>();
            foreach (uint arc in i_data) {
                result.Add(Convert.ToString(arc));
            }
            return result.ToArray();
        }

        internal ResponseOid(string i_name, Snmp.Message.VarBind.AbstractVarBind i_varbind) {
            Name = i_name;
            Oid = string.Join(".", _convert(i_varbind.Oid));
            // Only the last component the enumeration yields is kept; earlier ones are
            // overwritten. If the enumeration yields nothing, the constructor throws.
            var enumerator = i_varbind.ToTlv().GetEnumerator();
            ITlvComponent c = null;
            while (enumerator.MoveNext()) {
                c = enumerator.Current;
            }
            if (c != null) {
                Type = c.GetDataType();
                var data = c.ToByteArray();
                uint o;
                // Byte 0 is the tag, so length parsing starts at offset 1, and o receives how many
                // bytes the length field takes. For bytes 02 01 05, the length is 1 and o is 1, so
                // the copy starts at index 2 and Data becomes {05}.
                uint length = new Tlv.Factory.TlvFactory().LengthToUInt32(data, 1, out o);
                Data = new byte[length];
                Array.Copy(data,1+o,Data,0,length);
                Status = SmopResponse.ErrorStatus.NoError;
            }else
                throw new System.InvalidOperationException("varbinds contains no data.");
        }

        internal ResponseOid(string i_name, string i_oid, int i_type, byte[] i_data, SmopResponse.ErrorStatus i_status) {
            Name = i_name;
            Oid = i_oid;
            Type = i_type;
            Data = i_data;
            Status = i_status;
        }

        private static Selnevel.PelneNex.Protocol.Snmp.Tlv.Utility.TlvBitConverter converter = new Tlv.Utility.TlvBitConverter();
        /// <summary>
        /// Chooses a decoder from Type. Types with no case, and end-of-MIB-view or
        /// no-such-instance, return an empty string, while NULL returns the literal text "null".
        /// </summary>
        public object GetValue()
        {
            switch (Type)
            {
                case (int) Smi.Type.TYPE_INTEGER:
                    return converter.ToInt32(Data, 0, (uint) Data.Length);

                case (int) Smi.Type.TYPE_OBJECTIDENTIFIER:
                    return (new ObjectIdentifier(Data, 0, (uint) Data.Length).ValueArray);

                case (int) Smi.Type.TYPE_COUNTER32:
                case (int) Smi.Type.TYPE_GAUGE32:
                case (int) Smi.Type.TYPE_UNSIGNED32:
                case (int) Smi.Type.TYPE_TIMETICKS:
                    return converter.ToUInt32(Data, 0, (uint) Data.Length);

                case (int) Smi.Type.TYPE_COUNTER64:
                    return converter.ToUInt64(Data, 0, (uint) Data.Length);


                case (int) Smi.Type.TYPE_OCTETSTRING:
                    // Octet strings are always read as UTF-8, so bytes that are not valid UTF-8
                    // come back as replacement characters rather than raw bytes.
                    return (System.Text.Encoding.UTF8.GetString(Data));

                case (int) Smi.Type.TYPE_IPADDRESS:
                    // IPAddress accepts only 4- or 16-byte arrays and throws on any other length.
                    return new IPAddress(Data);

                case (int) Smi.Type.TYPE_OPAQUE:
                    return Data;

                case (int) Smi.Type.TYPE_NULL:
                    return "null";

                case (int) Smi.Type.TYPE_ENDOFMIBVIEW:
                    return string.Empty;
                case (int) Smi.Type.TYPE_NOSUCHINSTANCE:
                    return string.Empty;
            }
            return string.Empty;
        }


        public string GetValueAsString() {
            // An OID value is a uint[], whose ToString would give the type name, so its arcs are
            // joined with dots instead.
            if(Type==(int)Smi.Type.TYPE_OBJECTIDENTIFIER) {
                return string.Join(".", _convert((uint[]) GetValue()));
            }else
                return GetValue().ToString();
        }


        #region core methods

        /// <summary>
        /// Returns the final arc, or 0 when the parsed OID has no arcs, so a result of 0 can also
        /// mean an empty OID.
        /// </summary>
        public static uint GetLastOid(string i_oid) {
            var tmp = SnmpRequester.StringOidToUintOid(i_oid);
            int l = tmp.Length;
            if (l > 0) return tmp[l - 1];
            return 0;
        }

        /// <summary>
        /// Returns the next-to-last arc, or 0 when there are fewer than two arcs.
        /// </summary>
        public static uint GetLastSecondOid(string i_oid) {
            var tmp = SnmpRequester.StringOidToUintOid(i_oid);
            int l = tmp.Length;
            if (l > 1) return tmp[l - 2];
            return 0;
        }

        #endregion core methods

        public override string ToString() {
            var builder = new System.Text.StringBuilder();
            builder.Append(Name).Append(":");
            builder.Append(Oid);
            builder.Append("(").Append(Type.ToString()).Append(")=");
            builder.Append(GetValueAsString());
            return builder.ToString();
        }
    }

    [ Serializable ]
    [ DataContract ]
    public class ResponseWalk {
        [ DataMember ]
        public string Name { get; set; }
        [ DataMember ]
        public ResponseOid[][] Walk { get; set; }


        /// <summary>
        /// Matches Name with case-sensitive equality and returns the first hit. First throws
        /// InvalidOperationException when nothing matches, and that exception is turned into null
        /// here.
        /// </summary>
        public static ResponseOid Find(ResponseOid[] i_oids, string i_string) {
            ResponseOid result;
            try {
                result = System.Linq.Enumerable.First(i_oids, o => o.Name == i_string);
            }catch(InvalidOperationException) {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Writes the name, then each inner array as a bracketed block with one ResponseOid per
        /// line.
        /// </summary>
        public override string ToString() {
            var builder = new System.Text.StringBuilder();
            builder.Append(Name)
                   .Append(":")
                   .Append(Environment.NewLine);
            foreach (var a in Walk) {
                builder.Append("[");
                foreach (var p in a)
                    builder.Append(" ").Append(p.ToString()).Append(Environment.NewLine);
                builder.Append("]").Append(Environment.NewLine);
            }
            return builder.ToString();
        }
    }

    public class ResponseWithParams {
        public SmopResponse Response { get; set; }
        public SnmpParameters Parameters { get; set; }

        public ResponseWithParams(SmopResponse response, SnmpParameters parameters) {
            Response = response;
            Parameters = parameters;
        }
    }
}
