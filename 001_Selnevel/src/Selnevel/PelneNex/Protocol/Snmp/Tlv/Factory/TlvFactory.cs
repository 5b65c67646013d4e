using System;
using System.Collections.Generic;
using System.IO;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv.Factory
{
    /// <summary>
    /// Parses BER-encoded bytes into a tree of TLV components. Each tag selects its class, and
    /// constructed classes parse their own children through CreateList.
    /// </summary>
    public class TlvFactory
    {
        /// <summary>
        /// Parses the one TLV element that starts at the beginning of the array.
        /// </summary>
        public ITlvComponent Create(byte[] i_message)
        {
            if (i_message == null)
            {
                throw new ArgumentNullException();
            }
            uint lengthFieldBytes;
            uint valueOffset;
            uint valueLength = readHeader(i_message, 0, (uint)i_message.Length, out lengthFieldBytes, out valueOffset);

            return create(i_message[0], i_message, valueOffset, valueLength);
        }

        /// <summary>
        /// Parses the consecutive TLV elements that fill the given range of the array.
        /// </summary>
        public IList<ITlvComponent> CreateList(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            if (i_message == null || (ulong)i_messageOffset + i_messageLength > (ulong)i_message.Length)
            {
                throw new InvalidDataException();
            }
            var list = new List<ITlvComponent>();
            uint offset = i_messageOffset;
            uint end = i_messageOffset + i_messageLength;
            while (offset < end)
            {
                uint lengthFieldBytes;
                uint valueOffset;
                uint valueLength = readHeader(i_message, offset, end, out lengthFieldBytes, out valueOffset);
                list.Add(create(i_message[offset], i_message, valueOffset, valueLength));
                offset = valueOffset + valueLength;
            }
            return list;
        }

        /// <summary>
        /// Reads a length field. o_lengthFieldBytes counts every byte of the field, so the value
        /// starts at i_offset + o_lengthFieldBytes. E.g. 05 gives 5 in 1 byte, 82 01 00 gives 256
        /// in 3 bytes.
        /// </summary>
        public uint LengthToUInt32(byte[] i_message, uint i_offset, out uint o_lengthFieldBytes)
        {
            if (i_message == null || i_offset >= i_message.Length)
            {
                throw new InvalidDataException();
            }
            byte first = i_message[i_offset];
            if (first <= Constants.OneByteLengthThreshold)
            {
                o_lengthFieldBytes = 1;
                return first;
            }
            // The long form: the low 7 bits give the count of length bytes that follow. The
            // indefinite form (0x80) and lengths beyond 32 bits are not accepted.
            uint count = first & 0x7Fu;
            if (count == 0 || count > 4 || (ulong)i_offset + 1 + count > (ulong)i_message.Length)
            {
                throw new InvalidDataException();
            }
            uint length = 0;
            for (uint i = 0; i < count; i++)
            {
                length = (length << 8) | i_message[i_offset + 1 + i];
            }
            o_lengthFieldBytes = 1 + count;
            return length;
        }

        /// <summary>
        /// Reads the tag and length at i_offset and checks that the value ends by i_end.
        /// </summary>
        private uint readHeader(byte[] i_message, uint i_offset, uint i_end, out uint o_lengthFieldBytes, out uint o_valueOffset)
        {
            if (i_offset + 1 >= i_end)
            {
                throw new InvalidDataException();
            }
            uint length = LengthToUInt32(i_message, i_offset + 1, out o_lengthFieldBytes);
            o_valueOffset = i_offset + 1 + o_lengthFieldBytes;
            if ((ulong)o_valueOffset + length > i_end)
            {
                throw new InvalidDataException();
            }
            return length;
        }

        private ITlvComponent create(byte i_tagId, byte[] i_message, uint i_offset, uint i_length)
        {
            switch ((Constants.TagId)i_tagId)
            {
                case Constants.TagId.INTEGER: return new Integer(i_message, i_offset, i_length);
                case Constants.TagId.OCTETSTRING: return new OctetString(i_message, i_offset, i_length);
                case Constants.TagId.NULL: return new Null(i_message, i_offset, i_length);
                case Constants.TagId.OBJECTIDENTIFIRE: return new ObjectIdentifier(i_message, i_offset, i_length);
                case Constants.TagId.IPADDRESS: return new IpAddress(i_message, i_offset, i_length);
                case Constants.TagId.COUNTER32: return new Counter32(i_message, i_offset, i_length);
                case Constants.TagId.GAUGE32: return new Gauge32(i_message, i_offset, i_length);
                case Constants.TagId.TIMETICKS: return new TimeTicks(i_message, i_offset, i_length);
                case Constants.TagId.OPAQUE: return new Opaque(i_message, i_offset, i_length);
                case Constants.TagId.COUNTER64: return new Counter64(i_message, i_offset, i_length);
                case Constants.TagId.SEQUENCE: return new Sequence(i_message, i_offset, i_length);
                case Constants.TagId.GETREQUESTPDU: return new GetRequestPdu(i_message, i_offset, i_length);
                case Constants.TagId.GETNEXTREQUESTPDU: return new GetNextRequestPdu(i_message, i_offset, i_length);
                case Constants.TagId.GETRESPONSEPDU: return new GetResponsePdu(i_message, i_offset, i_length);
                case Constants.TagId.SETREQUESTPDU: return new SetRequestPdu(i_message, i_offset, i_length);
                case Constants.TagId.TRAPPDU: return new TrapPdu(i_message, i_offset, i_length);
                case Constants.TagId.GETBULKREQUESTPDU: return new GetBulkPdu(i_message, i_offset, i_length);
                case Constants.TagId.INFORMREQUESTPDU: return new InformRequestPdu(i_message, i_offset, i_length);
                case Constants.TagId.SNMPV2TRAPPDU: return new SNMPv2TrapPdu(i_message, i_offset, i_length);
                case Constants.TagId.REPORTPDU: return new ReportPdu(i_message, i_offset, i_length);
                case Constants.TagId.NOSUCHOBJECT: return new NoSuchObject(i_message, i_offset, i_length);
                case Constants.TagId.NOSUCHINSTANCE: return new NoSuchInstance(i_message, i_offset, i_length);
                case Constants.TagId.ENDOFMIBVIEW: return new EndOfMibView(i_message, i_offset, i_length);
                default: return new NotSupported(i_message, i_offset, i_length);
            }
        }
    }
}
