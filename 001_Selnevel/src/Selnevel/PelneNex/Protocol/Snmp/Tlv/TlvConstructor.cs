/*
 * Models BER tag-length-value data as a tree of ITlvComponent objects. AbstractConstructorTlv is
 * an inner node holding child components, AbstractPrimitiveTlv is a leaf carrying one value, and
 * each concrete class sets its tag from Constants.TagId. Parsing constructors take a message plus
 * the offset and length of the value bytes: constructed types pass that span to
 * TlvFactory.CreateList and keep the returned children, while leaves copy or decode the bytes
 * themselves or through TlvBitConverter. Building constructors take plain values instead.
 * ToByteArray rebuilds the wire form from the bottom up as tag bytes, length bytes and value
 * bytes, and a constructed node's value is its children's encodings placed end to end.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Selnevel.PelneNex.Protocol.Snmp.Tlv.Enumerator;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Factory;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Utility;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// Inner node for constructed types such as SEQUENCE and the PDUs. It stores no value bytes of
    /// its own; its value is rebuilt from the children on each ToByteArray call, so any change to
    /// the child list shows up in the next encoding.
    /// </summary>
    public abstract class AbstractConstructorTlv : ITlvComponent, IEnumerable<ITlvComponent>
    {
        /// <summary>
        /// Set by each subclass constructor; ToByteArray writes it as the tag, and GetDataType
        /// returns it as a number.
        /// </summary>
        protected Constants.TagId m_DataType;

        /// <summary>
        /// 指定したコンポーネントを追加する
        /// </summary>
        /// <param name="i_iTlvComponent">追加したいコンポーネント</param>
        public void Add(ITlvComponent i_iTlvComponent)
        {
            // Children are encoded in the order they were added, so the order of adding is the
            // order on the wire.
            m_childrenList.Add(i_iTlvComponent);
        }

        /// <summary>
        /// コンポーネントの子要素があるかどうかを返却する
        /// </summary>
        /// <returns>true = 子要素あり, false = 子要素なし</returns>
        public bool HasChild()
        {
            if (m_childrenList.Count != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// コンポーネントの子要素を返却する
        /// </summary>
        /// <returns>コンポーネントの子要素</returns>
        public IList<ITlvComponent> GetChildrenList()
        {
            // Returns the live list, not a copy: inserting or removing through it changes this
            // node's encoding.
            return m_childrenList;
        }

        /// <summary>
        /// コンポーネントのデータ型の取得
        /// </summary>
        /// <returns>コンポーネントのデータ型</returns>
        public int GetDataType()
        {
            return (int)m_DataType;
        }

        /// <summary>
        /// コンポーネントの長さの取得
        /// </summary>
        /// <returns>コンポーネントの長さ</returns>
        public int GetLentghInByteArray()
        {
            // The length is found by encoding the whole subtree and includes the tag and length
            // bytes as well as the value; each call encodes every descendant again.
            return ToByteArray().Length;
        }

        /// <summary>
        /// コンポーネントのデータをバイナリにして返却する
        /// </summary>
        /// <returns>コンポーネントのデータ</returns>
        public byte[] ToByteArray()
        {
            var converter = new TlvBitConverter();

            // Encoding takes two passes: first each child is encoded and the sizes are summed into
            // count, then the pieces are copied end to end into one buffer. For example, two Null
            // children each give 05 00, so count is 4 and the value is 05 00 05 00.
            var buffs = new List<byte[]>();
            int count = 0;
            // With no children, count stays 0, the value is empty and the length written is 0.
            if (HasChild())
            {
                var children = GetChildrenList();
                foreach (var child in children)
                {
                    var binary = child.ToByteArray();
                    buffs.Add(binary);
                    count += binary.Length;
                }
            }

            var values = new byte[count];

            var enumerator = buffs.GetEnumerator();
            int offset = 0;
            while (enumerator.MoveNext())
            {
                var value = enumerator.Current;
                for (int i = 0; i < value.Length; i++)
                {
                    values[offset + i] = value[i];
                }
                offset += value.Length;
            }

            // The length covers only the joined child bytes, not this node's own tag and length
            // bytes.
            var lengths = converter.GetBytesFromLength((uint)values.Length);
            var dataTypes = converter.GetBytesFromTagId((uint)m_DataType);

            // The output holds the tag bytes, then the length bytes, then the value, each copied
            // at the offset where the previous part ended.
            var tlv = new byte[dataTypes.Length + lengths.Length + values.Length];
            for (int i = 0; i < dataTypes.Length; i++)
            {
                tlv[i] = dataTypes[i];
            }
            for (int i = 0; i < lengths.Length; i++)
            {
                tlv[dataTypes.Length + i] = lengths[i];
            }
            for (int i = 0; i < values.Length; i++)
            {
                tlv[dataTypes.Length + lengths.Length + i] = values[i];
            }

            return tlv;
        }

        /// <summary>
        /// コンポーネントの列挙子を取得
        /// </summary>
        /// <returns>列挙子(深さ優先探索)</returns>
        public IEnumerator<ITlvComponent> GetEnumerator()
        {
            // Enumeration is handed to DepthFirstOrder with this node as its root, so a foreach
            // over a node walks its subtree.
            return new DepthFirstOrder(this);
        }

        /// <summary>
        /// IEnumerableの切り離し
        /// ジェネリック列挙子のみの実装を強制
        /// </summary>
        /// <returns>InvalidOperationException</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // A foreach over a variable typed as the class or as IEnumerable<ITlvComponent> binds
            // to the generic method above; only code that goes through the non-generic IEnumerable
            // gets InvalidOperationException.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the list starts empty; building
        /// constructors and Add work on it directly, and parsing constructors replace it with the
        /// factory's list.
        /// </summary>
        protected IList<ITlvComponent> m_childrenList = new List<ITlvComponent>();
        /// <summary>
        /// Each node creates its own factory, which the shown subclasses use only in their parsing
        /// constructors.
        /// </summary>
        protected TlvFactory m_tlvFactory = new TlvFactory();
    }

    /// <summary>
    /// Base for leaves: a leaf has no children, and each subclass supplies its own ToByteArray.
    /// </summary>
    public abstract class AbstractPrimitiveTlv : ITlvComponent, IEnumerable<ITlvComponent>
    {
        protected Constants.TagId m_DataType;

        /// <summary>
        /// Most leaves build tag, length and value through TlvBitConverter; the empty-value markers
        /// write fixed two-byte arrays instead.
        /// </summary>
        public abstract byte[] ToByteArray();

        /// <summary>
        /// 指定したコンポーネントを追加する
        /// </summary>
        /// <param name="i_iTlvComponent">追加したいコンポーネント</param>
        public void Add(ITlvComponent i_iTlvComponent)
        {
            // Leaves cannot hold children, so Add always throws InvalidOperationException.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// コンポーネントの子要素があるかどうかを返却する
        /// </summary>
        /// <returns>true = 子要素あり, false = 子要素なし</returns>
        public bool HasChild()
        {
            return false;
        }

        /// <summary>
        /// コンポーネントの子要素を返却する
        /// </summary>
        /// <returns>コンポーネントの子要素</returns>
        public IList<ITlvComponent> GetChildrenList()
        {
            // Returns a new empty list on each call, so adding to the result has no effect on this
            // leaf.
            return new List<ITlvComponent>();
        }

        /// <summary>
        /// コンポーネントのデータ型の取得
        /// </summary>
        /// <returns>コンポーネントの値</returns>
        public int GetDataType()
        {
            return (int)m_DataType;
        }

        /// <summary>
        /// コンポーネントの長さの取得
        /// </summary>
        /// <returns>コンポーネントの長さ</returns>
        public int GetLentghInByteArray()
        {
            // The value is encoded only to measure it; for NotSupported this throws
            // NotSupportedException.
            return ToByteArray().Length;
        }

        /// <summary>
        /// コンポーネントの列挙子を取得
        /// </summary>
        /// <returns>列挙子(深さ優先探索)</returns>
        public IEnumerator<ITlvComponent> GetEnumerator()
        {
            return new DepthFirstOrder(this);
        }

        /// <summary>
        /// IEnumerableの切り離し
        /// ジェネリック列挙子のみの実装を強制
        /// </summary>
        /// <returns>InvalidOperationException</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Used by the parsing constructors of the integer-valued leaves to decode their value
        /// bytes; their ToByteArray methods create a separate converter on each call.
        /// </summary>
        protected TlvBitConverter m_tlvBitConverter = new TlvBitConverter();
    }

    public class Constants
    {
        // "IpAddress"型の値のバイト数
        public const uint IpAddressBytes = 4;

        // 1バイトで表現できる長さの上限値
        public const uint OneByteLengthThreshold = 127;

        /// <summary>
        /// These are the BER identifier bytes SNMP uses: universal types 0x02 to 0x06 and SEQUENCE
        /// 0x30, application types 0x40 to 0x46, constructed context-specific PDUs 0xA0 to 0xA8,
        /// and the 0x80 to 0x82 exception markers that stand in place of a value in a response.
        /// </summary>
        public enum TagId
        {
            INTEGER = 0x02,           // "Integer"型のTagId
            OCTETSTRING = 0x04,       // "OctetString"型のTagId
            NULL = 0x05,              // "Null"型のTagId
            OBJECTIDENTIFIRE = 0x06,  // "ObjectIdentifier"型のTagId
            IPADDRESS = 0x40,         // "IpAddress"型のTagId
            COUNTER32 = 0x41,         // "Counter32"型のTagId
            GAUGE32 = 0x42,           // "Gauge32"型のTagId
            TIMETICKS = 0x43,         // "TimeTicks"型のTagId
            OPAQUE = 0x44,            // "Opaque"型のTagId
            COUNTER64 = 0x46,         // "Counter64"型のTagId
            SEQUENCE = 0x30,          // SEQUENCE型
            GETREQUESTPDU = 0xA0,     // "GetRequestPdu"型のTagId
            GETNEXTREQUESTPDU = 0xA1, // "GetNextRequestPdu"型のTagId
            GETRESPONSEPDU = 0xA2,    // "GetResponsePdu"型のTagId
            SETREQUESTPDU = 0xA3,     // "SetRequestPdu"型のTagId
            TRAPPDU = 0xA4,           // "TrapPdu"型のTagId
            GETBULKREQUESTPDU = 0xA5, // "GetBulkPdu"型のTagId
            INFORMREQUESTPDU = 0xA6,  // "InformRequestPdu"型のTagId
            SNMPV2TRAPPDU = 0xA7,     // "SnmpV2TrapPdu"型のTagId
            REPORTPDU = 0xA8,         // "ReportPdu"型のTagId
            NOSUCHOBJECT = 0x80,      // "NoSuchObject"型のTagId
            NOSUCHINSTANCE = 0x81,    // "NoSuchInstance "型のTagId
            ENDOFMIBVIEW = 0x82,      // "EndOfMibView"型のTagId
        }
    }

    /// <summary>
    /// Unsigned 32-bit counter leaf; the parsing constructor decodes the value span, and the
    /// building constructor stores the number as given.
    /// </summary>
    public class Counter32 : AbstractPrimitiveTlv
    {
        private uint m_value;

        public uint Value
        {
            get
            {
                return m_value;
            }
        }

        public Counter32(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.COUNTER32;
            // Only the span from i_messageOffset for i_messageLength bytes is handed to the
            // converter, and it is decoded as an unsigned 32-bit number.
            m_value = m_tlvBitConverter.ToUInt32(i_message, i_messageOffset, i_messageLength);
        }

        public Counter32(uint i_value)
        {
            m_DataType = Constants.TagId.COUNTER32;
            m_value = i_value;
        }

        public override byte[] ToByteArray()
        {
            var converter = new TlvBitConverter();

            // The length header is derived from the count of value bytes the converter produced,
            // so the header always matches the value that follows it.
            var values = converter.GetBytes(m_value);
            var lengths = converter.GetBytesFromLength((uint)values.Length);
            var dataTypes = converter.GetBytesFromTagId((uint)m_DataType);

            // Output layout is tag bytes, then length bytes, then value bytes; the same assembly
            // is repeated in the other value-carrying leaves.
            var tlv = new byte[dataTypes.Length + lengths.Length + values.Length];
            for (int i = 0; i < dataTypes.Length; i++)
            {
                tlv[i] = dataTypes[i];
            }
            for (int i = 0; i < lengths.Length; i++)
            {
                tlv[dataTypes.Length + i] = lengths[i];
            }
            for (int i = 0; i < values.Length; i++)
            {
                tlv[dataTypes.Length + lengths.Length + i] = values[i];
            }

            return tlv;
        }
    }

    /// <summary>
    /// Same shape as Counter32 but holding 64 bits, decoded with ToUInt64 and encoded from a ulong.
    /// </summary>
    public class Counter64 : AbstractPrimitiveTlv
    {
        private ulong m_value;

        public ulong Value
        {
            get
            {
                return m_value;
            }
        }

        public Counter64(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.COUNTER64;
            // The value span is decoded as an unsigned 64-bit number.
            m_value = m_tlvBitConverter.ToUInt64(i_message, i_messageOffset, i_messageLength);
        }

        public Counter64(ulong i_value)
        {
            m_DataType = Constants.TagId.COUNTER64;
            m_value = i_value;
        }

        public override byte[] ToByteArray()
        {
            var converter = new TlvBitConverter();

            var values = converter.GetBytes(m_value);
            var lengths = converter.GetBytesFromLength((uint)values.Length);
            var dataTypes = converter.GetBytesFromTagId((uint)m_DataType);

            var tlv = new byte[dataTypes.Length + lengths.Length + values.Length];
            for (int i = 0; i < dataTypes.Length; i++)
            {
                tlv[i] = dataTypes[i];
            }
            for (int i = 0; i < lengths.Length; i++)
            {
                tlv[dataTypes.Length + i] = lengths[i];
            }
            for (int i = 0; i < values.Length; i++)
            {
                tlv[dataTypes.Length + lengths.Length + i] = values[i];
            }

            return tlv;
        }
    }

    /// <summary>
    /// Exception marker that stands in place of a value in a response and carries no data.
    /// </summary>
    public class EndOfMibView : AbstractPrimitiveTlv
    {
        /// <summary>
        /// The message span is not read; the marker has no value bytes to decode.
        /// </summary>
        public EndOfMibView(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.ENDOFMIBVIEW;
        }

        public EndOfMibView()
        {
            m_DataType = Constants.TagId.ENDOFMIBVIEW;
        }

        public override byte[] ToByteArray()
        {
            // Encoded as the fixed pair 82 00, the tag followed by a zero length, without the
            // converter, since the value is always empty.
            var tlv = new byte[] { (byte)Constants.TagId.ENDOFMIBVIEW, 0 };

            return tlv;
        }
    }

    /// <summary>
    /// Unsigned 32-bit gauge leaf, built like Counter32 but tagged 0x42, so the two stay distinct
    /// types on the wire.
    /// </summary>
    public class Gauge32 : AbstractPrimitiveTlv
    {
        private uint m_value;

        public uint Value
        {
            get
            {
                return m_value;
            }
        }

        public Gauge32(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.GAUGE32;
            // The value span is decoded as an unsigned 32-bit number, as in Counter32.
            m_value = m_tlvBitConverter.ToUInt32(i_message, i_messageOffset, i_messageLength);
        }

        public Gauge32(uint i_value)
        {
            m_DataType = Constants.TagId.GAUGE32;
            m_value = i_value;
        }

        public override byte[] ToByteArray()
        {
            var converter = new TlvBitConverter();

            var values = converter.GetBytes(m_value);
            var lengths = converter.GetBytesFromLength((uint)values.Length);
            var dataTypes = converter.GetBytesFromTagId((uint)m_DataType);

            var tlv = new byte[dataTypes.Length + lengths.Length + values.Length];
            for (int i = 0; i < dataTypes.Length; i++)
            {
                tlv[i] = dataTypes[i];
            }
            for (int i = 0; i < lengths.Length; i++)
            {
                tlv[dataTypes.Length + i] = lengths[i];
            }
            for (int i = 0; i < values.Length; i++)
            {
                tlv[dataTypes.Length + lengths.Length + i] = values[i];
            }

            return tlv;
        }
    }

    /// <summary>
    /// Constructed GetBulk PDU node; its children are whatever the factory parses from the value
    /// span, or whatever is added later.
    /// </summary>
    public class GetBulkPdu : AbstractConstructorTlv
    {
        public GetBulkPdu(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.GETBULKREQUESTPDU;
            // The factory's list replaces the empty one from the field initializer, so the parsed
            // children become this node's children.
            m_childrenList = m_tlvFactory.CreateList(i_message, i_messageOffset, i_messageLength);
        }

        public GetBulkPdu()
        {
            m_DataType = Constants.TagId.GETBULKREQUESTPDU;
            // Building constructor: starts with no children, and the caller adds the PDU fields in
            // wire order.
            m_childrenList = new List<ITlvComponent>();
        }
    }

    /// <summary>
    /// Constructed GetNext PDU node, built the same way as the other PDUs, differing only in its
    /// tag.
    /// </summary>
    public class GetNextRequestPdu : AbstractConstructorTlv
    {
        public GetNextRequestPdu(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.GETNEXTREQUESTPDU;
            m_childrenList = m_tlvFactory.CreateList(i_message, i_messageOffset, i_messageLength);
        }

        public GetNextRequestPdu()
        {
            m_DataType = Constants.TagId.GETNEXTREQUESTPDU;
            m_childrenList = new List<ITlvComponent>();
        }
    }

    /// <summary>
    /// Constructed Get PDU node; parsing fills the children from the factory, and building starts
    /// with an empty list.
    /// </summary>
    public class GetRequestPdu : AbstractConstructorTlv
    {
        public GetRequestPdu(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.GETREQUESTPDU;
            m_childrenList = m_tlvFactory.CreateList(i_message, i_messageOffset, i_messageLength);
        }

        public GetRequestPdu()
        {
            m_DataType = Constants.TagId.GETREQUESTPDU;
            m_childrenList = new List<ITlvComponent>();
        }
    }

    /// <summary>
    /// Constructed response PDU node; a received response is parsed into its children by the
    /// factory.
    /// </summary>
    public class GetResponsePdu : AbstractConstructorTlv
    {
        public GetResponsePdu(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.GETRESPONSEPDU;
            m_childrenList = m_tlvFactory.CreateList(i_message, i_messageOffset, i_messageLength);
        }

        public GetResponsePdu()
        {
            m_DataType = Constants.TagId.GETRESPONSEPDU;
            m_childrenList = new List<ITlvComponent>();
        }
    }

    /// <summary>
    /// Constructed Inform PDU node, differing from the other PDUs only in its tag.
    /// </summary>
    public class InformRequestPdu : AbstractConstructorTlv
    {
        public InformRequestPdu(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.INFORMREQUESTPDU;
            m_childrenList = m_tlvFactory.CreateList(i_message, i_messageOffset, i_messageLength);
        }

        public InformRequestPdu()
        {
            m_DataType = Constants.TagId.INFORMREQUESTPDU;
            m_childrenList = new List<ITlvComponent>();
        }
    }

    /// <summary>
    /// Signed 32-bit integer leaf; values are kept as int.
    /// </summary>
    public class Integer : AbstractPrimitiveTlv
    {
        private int m_value;

        public int Value
        {
            get
            {
                return m_value;
            }
        }

        public Integer(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.INTEGER;
            // The value span is decoded as a signed 32-bit number.
            m_value = m_tlvBitConverter.ToInt32(i_message, i_messageOffset, i_messageLength);
        }

        public Integer(int i_value)
        {
            m_DataType = Constants.TagId.INTEGER;
            m_value = i_value;
        }

        public override byte[] ToByteArray()
        {
            var converter = new TlvBitConverter();

            // The signed value is turned into bytes by the converter, and the length header is
            // taken from however many bytes it produced.
            var values = converter.GetBytes(m_value);
            var lengths = converter.GetBytesFromLength((uint)values.Length);
            var dataTypes = converter.GetBytesFromTagId((uint)m_DataType);

            var tlv = new byte[dataTypes.Length + lengths.Length + values.Length];
            for (int i = 0; i < dataTypes.Length; i++)
            {
                tlv[i] = dataTypes[i];
            }
            for (int i = 0; i < lengths.Length; i++)
            {
                tlv[dataTypes.Length + i] = lengths[i];
            }
            for (int i = 0; i < values.Length; i++)
            {
                tlv[dataTypes.Length + lengths.Length + i] = values[i];
            }

            return tlv;
        }
    }

    /// <summary>
    /// Four-byte address leaf; both constructors require exactly four bytes.
    /// </summary>
    public class IpAddress : AbstractPrimitiveTlv
    {
        private byte[] m_valueArray;

        public byte[] ValueArray
        {
            get
            {
                return (byte[])m_valueArray.Clone();
            }
        }

        public IpAddress(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            // Length is checked first, so a span of any other length fails with
            // InvalidDataException before the message is examined.
            if (i_messageLength != Constants.IpAddressBytes)
            {
                throw new InvalidDataException();
            }
            // The sum is taken in ulong so a large offset cannot wrap: offset 0xFFFFFFFE plus
            // length 4 gives 0x100000002 here, past the end of any array, whereas in uint it would
            // wrap to 2 and pass.
            if (i_message == null || (ulong)i_messageOffset + i_messageLength > (ulong)i_message.Length)
            {
                throw new InvalidDataException();
            }
            m_DataType = Constants.TagId.IPADDRESS;
            // The four address bytes are copied out, so the leaf no longer depends on the message
            // buffer.
            m_valueArray = new byte[(int)i_messageLength];
            for (uint i = 0; i < i_messageLength; i++)
            {
                m_valueArray[i] = i_message[i_messageOffset + i];
            }
        }

        public IpAddress(byte[] i_valueArray)
        {
            // A null array throws NullReferenceException when Length is read; a wrong length
            // throws InvalidDataException.
            if (i_valueArray.Length != Constants.IpAddressBytes)
            {
                throw new InvalidDataException();
            }
            m_DataType = Constants.TagId.IPADDRESS;
            // Cloning means later writes to the caller's array do not change the stored address.
            m_valueArray = (byte[])i_valueArray.Clone();
        }

        public override byte[] ToByteArray()
        {
            var converter = new TlvBitConverter();

            // ValueArray returns a copy of exactly four bytes, so the length header always encodes
            // 4.
            var values = ValueArray;
            var lengths = converter.GetBytesFromLength((uint)values.Length);
            var dataTypes = converter.GetBytesFromTagId((uint)m_DataType);

            var tlv = new byte[dataTypes.Length + lengths.Length + values.Length];
            for (int i = 0; i < dataTypes.Length; i++)
            {
                tlv[i] = dataTypes[i];
            }
            for (int i = 0; i < lengths.Length; i++)
            {
                tlv[dataTypes.Length + i] = lengths[i];
            }
            for (int i = 0; i < values.Length; i++)
            {
                tlv[dataTypes.Length + lengths.Length + i] = values[i];
            }

            return tlv;
        }
    }

    /// <summary>
    /// Exception marker for a missing instance; it carries no data, and parsing ignores the span.
    /// </summary>
    public class NoSuchInstance : AbstractPrimitiveTlv
    {
        public NoSuchInstance(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.NOSUCHINSTANCE;
        }

        public NoSuchInstance()
        {
            m_DataType = Constants.TagId.NOSUCHINSTANCE;
        }

        public override byte[] ToByteArray()
        {
            // Encoded as the fixed pair 81 00, the tag followed by a zero length.
            var tlv = new byte[] { (byte)Constants.TagId.NOSUCHINSTANCE, 0 };

            return tlv;
        }
    }

    /// <summary>
    /// Exception marker for a missing object; it carries no data, and parsing ignores the span.
    /// </summary>
    public class NoSuchObject : AbstractPrimitiveTlv
    {
        public NoSuchObject(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.NOSUCHOBJECT;
        }

        public NoSuchObject()
        {
            m_DataType = Constants.TagId.NOSUCHOBJECT;
        }

        public override byte[] ToByteArray()
        {
            // Encoded as the fixed pair 80 00, the tag followed by a zero length.
            var tlv = new byte[] { (byte)Constants.TagId.NOSUCHOBJECT, 0 };

            return tlv;
        }
    }

    /// <summary>
    /// Keeps raw value bytes without interpreting them; it has no tag of its own and cannot be
    /// encoded again.
    /// </summary>
    public class NotSupported : AbstractPrimitiveTlv
    {
        private byte[] m_valueArray;

        public byte[] ValueArray
        {
            get
            {
                return (byte[])m_valueArray.Clone();
            }
        }

        /// <summary>
        /// m_DataType is never assigned, so GetDataType returns 0, which matches no TagId member.
        /// </summary>
        public NotSupported(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            if (i_message == null || (ulong)i_messageOffset + i_messageLength > (ulong)i_message.Length)
            {
                throw new InvalidDataException();
            }
            // A zero length gives an empty array; bytes are copied out of the message after the
            // same ulong bounds check used by IpAddress.
            m_valueArray = new byte[i_messageLength];
            for (long i = 0; i < i_messageLength; i++)
            {
                m_valueArray[i] = i_message[i_messageOffset + i];
            }
        }

        public override byte[] ToByteArray()
        {
            // Encoding is refused: ToByteArray and GetLentghInByteArray throw
            // NotSupportedException, and so does ToByteArray on any constructed node that holds
            // this leaf.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Leaf with no value; parsing ignores the span.
    /// </summary>
    public class Null : AbstractPrimitiveTlv
    {
        public Null(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.NULL;
        }

        public Null()
        {
            m_DataType = Constants.TagId.NULL;
        }

        public override byte[] ToByteArray()
        {
            // Encoded as the fixed pair 05 00, the tag followed by a zero length.
            var tlv = new byte[] { (byte)Constants.TagId.NULL, 0 };

            return tlv;
        }
    }

    /// <summary>
    /// OID leaf that stores its arcs as a list of uint; on the wire the first two arcs share one
    /// base-128 subidentifier.
    /// </summary>
    public class ObjectIdentifier : AbstractPrimitiveTlv
    {
        private IList<uint> m_list = new List<uint>();

        public uint[] ValueArray
        {
            get
            {
                // Copies into a new array, so callers cannot change the stored arcs.
                var values = new uint[m_list.Count];
                m_list.CopyTo(values, 0);

                return values;
            }
        }

        /// <summary>
        /// Counts arcs, not encoded bytes; a parsed OID has at least two, since the first
        /// subidentifier always yields two arcs.
        /// </summary>
        public int Length
        {
            get
            {
                return m_list.Count;
            }
        }

        public ObjectIdentifier(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            // An empty value is rejected because the packed first subidentifier needs at least one
            // byte; the ulong sum guards against uint wrap, as in IpAddress.
            if (i_message == null || i_messageLength == 0 || (ulong)i_messageOffset + i_messageLength > (ulong)i_message.Length)
            {
                throw new InvalidDataException();
            }
            m_DataType = Constants.TagId.OBJECTIDENTIFIRE;
            // The first subidentifier packs two arcs as first×40 + second. For example, 0x2B (43)
            // gives arcs 1 and 3, and 0x88 0x37 (999) gives arcs 2 and 919.
            uint offset;
            // offset receives how many bytes the first subidentifier used, so the loop below
            // starts at the byte after it.
            uint combined = DecodeSubObjectIdentifire(i_message, i_messageOffset, i_messageLength, out offset);
            m_list.Add(DecodeFirstSubObjectIdentifire(combined));
            m_list.Add(DecodeSecondSubObjectIdentifire(combined));

            // Decoding continues after that combined subidentifier. Each later arc takes a
            // variable number of bytes, reported through subOidLength.
            while (offset < i_messageLength)
            {
                uint subOidLength;
                // Passing the remaining count keeps the decoder inside this value span; e.g. value
                // 2B 06 01 decodes as 43 (arcs 1 and 3), then 6 and 1, giving 1.3.6.1.
                m_list.Add(DecodeSubObjectIdentifire(i_message, i_messageOffset + offset, i_messageLength - offset, out subOidLength));
                offset += subOidLength;

                // offset is compared against the span length after each subidentifier, and passing
                // the end throws IndexOutOfRangeException.
                if (i_messageLength < offset)
                {
                    throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Arcs are copied one at a time, so the caller's array stays independent; a null array
        /// throws NullReferenceException when Length is read.
        /// </summary>
        public ObjectIdentifier(uint[] i_valueArray)
        {
            m_DataType = Constants.TagId.OBJECTIDENTIFIRE;
            for (int i = 0; i < i_valueArray.Length; i++)
            {
                m_list.Add(i_valueArray[i]);
            }
        }

        public override byte[] ToByteArray()
        {
            var converter = new TlvBitConverter();

            // The value bytes are the packed base-128 subidentifiers, and the length header is
            // derived from their count.
            var values = ValueToByteArray();
            var lengths = converter.GetBytesFromLength((uint)values.Length);
            var dataTypes = converter.GetBytesFromTagId((uint)m_DataType);

            var tlv = new byte[dataTypes.Length + lengths.Length + values.Length];
            for (int i = 0; i < dataTypes.Length; i++)
            {
                tlv[i] = dataTypes[i];
            }
            for (int i = 0; i < lengths.Length; i++)
            {
                tlv[dataTypes.Length + i] = lengths[i];
            }
            for (int i = 0; i < values.Length; i++)
            {
                tlv[dataTypes.Length + lengths.Length + i] = values[i];
            }

            return tlv;
        }

        private uint DecodeFirstSubObjectIdentifire(uint i_combined)
        {
            // Integer division by 40 recovers the first arc from the combined value; arc 2 takes
            // every value from 80 up.
            return Math.Min(i_combined / 40u, 2u);
        }

        private uint DecodeSecondSubObjectIdentifire(uint i_combined)
        {
            // The second arc is what remains after removing first×40, e.g. 43 gives 3, and 100
            // gives 20 under first arc 2, so under arc 2 the second arc can exceed 39.
            return i_combined - DecodeFirstSubObjectIdentifire(i_combined) * 40u;
        }

        /// <summary>
        /// Reads one base-128 subidentifier, seven bits per byte with the high byte first; a byte
        /// with the high bit set means more follow. E.g. 0x82 0x2C gives 2×128+44 = 300, with
        /// o_subOidLength 2. If every byte in the span has the high bit set, all of them are
        /// consumed.
        /// </summary>
        private uint DecodeSubObjectIdentifire(byte[] i_target, uint i_offset, uint i_count, out uint o_subOidLength)
        {
            uint decodedSubOid = 0;
            o_subOidLength = 0;

            uint offset = 0;
            while (offset < i_count)
            {
                o_subOidLength++;
                // The shift is allowed only while the value is at most 0x01FFFFFF, so seven more
                // bits still fit in 32; bytes 8F FF FF FF 7F give 0xFFFFFFFF, while a five-byte
                // arc starting 0x90 throws OverflowException.
                if (decodedSubOid <= (0xFFFFFFFF >> 7))
                {
                    decodedSubOid <<= 7;
                    decodedSubOid += i_target[i_offset + offset] & 0x7fu;
                    if ((i_target[i_offset + offset] & 0x80) == 0)
                    {
                        break;
                    }
                }
                else
                {
                    throw new OverflowException();
                }
                offset++;
            }

            return decodedSubOid;
        }

        /// <summary>
        /// Each arc is split into seven-bit groups starting from the lowest, and the high bit is
        /// set on every group after the first; reversing the groups then leaves the high bit clear
        /// only on the final byte.
        /// </summary>
        private byte[] ValueToByteArray()
        {
            var values = ValueArray;

            var buf = new List<byte>();
            // The first two arcs are packed back into one subidentifier as first×40 + second.
            // This means the OID must have at least two arcs.
            var rest = new List<byte>();
            // Starting at 1 lets index 1 emit the packed pair, so arc 0 is never written on its
            // own; e.g. {1, 3, 6, 1} gives 2B 06 01.
            for (int i = 1; i < values.Length; i++)
            {
                rest.Clear();
                uint val = i == 1 ? values[0] * 40 + values[1] : values[i];
                // The do-while writes at least one byte, so an arc of 0 encodes as 00; 300
                // produces 0x2C, then 0x82, which are reversed to 82 2C.
                do
                {
                    byte b = (byte)(val & 0x7f);
                    if (0 < rest.Count)
                    {
                        b |= 0x80;
                    }
                    rest.Add(b);
                    val >>= 7;
                }
                while (0 < val);

                rest.Reverse();
                buf.AddRange(rest);
            }

            return buf.ToArray();
        }
    }

    /// <summary>
    /// Leaf holding arbitrary bytes; no text encoding is applied here.
    /// </summary>
    public class OctetString : AbstractPrimitiveTlv
    {
        private byte[] m_valueArray;

        public byte[] ValueArray
        {
            get
            {
                return (byte[])m_valueArray.Clone();
            }
        }

        public OctetString(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            // Rejects a null message or a span that runs past its end, using the ulong sum so the
            // offset cannot wrap.
            if (i_message == null || (ulong)i_messageOffset + i_messageLength > (ulong)i_message.Length)
            {
                throw new InvalidDataException();
            }
            m_DataType = Constants.TagId.OCTETSTRING;
            // A zero length is allowed and gives an empty string value.
            m_valueArray = new byte[i_messageLength];
            for (long i = 0; i < i_messageLength; i++)
            {
                m_valueArray[i] = i_message[i_messageOffset + i];
            }
        }

        public OctetString(byte[] i_valueArray)
        {
            m_DataType = Constants.TagId.OCTETSTRING;
            // Cloning keeps the caller's later writes out of the stored value; a null array throws
            // NullReferenceException from Clone.
            m_valueArray = (byte[])i_valueArray.Clone();
        }

        public override byte[] ToByteArray()
        {
            var converter = new TlvBitConverter();

            // ValueArray returns a copy, and its length sets the header.
            var values = ValueArray;
            var lengths = converter.GetBytesFromLength((uint)values.Length);
            var dataTypes = converter.GetBytesFromTagId((uint)m_DataType);

            var tlv = new byte[dataTypes.Length + lengths.Length + values.Length];
            for (int i = 0; i < dataTypes.Length; i++)
            {
                tlv[i] = dataTypes[i];
            }
            for (int i = 0; i < lengths.Length; i++)
            {
                tlv[dataTypes.Length + i] = lengths[i];
            }
            for (int i = 0; i < values.Length; i++)
            {
                tlv[dataTypes.Length + lengths.Length + i] = values[i];
            }

            return tlv;
        }
    }

    /// <summary>
    /// Leaf holding opaque bytes kept raw; handled like OctetString but tagged 0x44.
    /// </summary>
    public class Opaque : AbstractPrimitiveTlv
    {
        private byte[] m_valueArray;

        public byte[] ValueArray
        {
            get
            {
                return (byte[])m_valueArray.Clone();
            }
        }

        public Opaque(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            // Same bounds rule as OctetString: null message or overrun span throws
            // InvalidDataException.
            if (i_message == null || (ulong)i_messageOffset + i_messageLength > (ulong)i_message.Length)
            {
                throw new InvalidDataException();
            }
            m_DataType = Constants.TagId.OPAQUE;
            m_valueArray = new byte[i_messageLength];
            for (long i = 0; i < i_messageLength; i++)
            {
                m_valueArray[i] = i_message[i_messageOffset + i];
            }
        }

        public Opaque(byte[] i_valueArray)
        {
            m_DataType = Constants.TagId.OPAQUE;
            // Cloned like OctetString, so the stored bytes are independent of the caller's array.
            m_valueArray = (byte[])i_valueArray.Clone();
        }

        public override byte[] ToByteArray()
        {
            var converter = new TlvBitConverter();

            var values = ValueArray;
            var lengths = converter.GetBytesFromLength((uint)values.Length);
            var dataTypes = converter.GetBytesFromTagId((uint)m_DataType);

            var tlv = new byte[dataTypes.Length + lengths.Length + values.Length];
            for (int i = 0; i < dataTypes.Length; i++)
            {
                tlv[i] = dataTypes[i];
            }
            for (int i = 0; i < lengths.Length; i++)
            {
                tlv[dataTypes.Length + i] = lengths[i];
            }
            for (int i = 0; i < values.Length; i++)
            {
                tlv[dataTypes.Length + lengths.Length + i] = values[i];
            }

            return tlv;
        }
    }

    /// <summary>
    /// Constructed Report PDU node, differing from the other PDUs only in its tag.
    /// </summary>
    public class ReportPdu : AbstractConstructorTlv
    {
        public ReportPdu(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.REPORTPDU;
            m_childrenList = m_tlvFactory.CreateList(i_message, i_messageOffset, i_messageLength);
        }

        public ReportPdu()
        {
            m_DataType = Constants.TagId.REPORTPDU;
            m_childrenList = new List<ITlvComponent>();
        }
    }

    /// <summary>
    /// Universal SEQUENCE node; it wraps whole messages and lists, and its children come from the
    /// factory when parsed.
    /// </summary>
    public class Sequence : AbstractConstructorTlv
    {
        public Sequence(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.SEQUENCE;
            m_childrenList = m_tlvFactory.CreateList(i_message, i_messageOffset, i_messageLength);
        }

        public Sequence()
        {
            m_DataType = Constants.TagId.SEQUENCE;
            m_childrenList = new List<ITlvComponent>();
        }
    }

    /// <summary>
    /// Constructed Set PDU node; when building one, the caller adds its fields in wire order, since
    /// that order is kept on encoding.
    /// </summary>
    public class SetRequestPdu : AbstractConstructorTlv
    {
        public SetRequestPdu(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.SETREQUESTPDU;
            m_childrenList = m_tlvFactory.CreateList(i_message, i_messageOffset, i_messageLength);
        }

        public SetRequestPdu()
        {
            m_DataType = Constants.TagId.SETREQUESTPDU;
            m_childrenList = new List<ITlvComponent>();
        }
    }

    /// <summary>
    /// Constructed SNMPv2 trap PDU node, built like the other PDUs.
    /// </summary>
    public class SNMPv2TrapPdu : AbstractConstructorTlv
    {
        public SNMPv2TrapPdu(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.SNMPV2TRAPPDU;
            m_childrenList = m_tlvFactory.CreateList(i_message, i_messageOffset, i_messageLength);
        }

        public SNMPv2TrapPdu()
        {
            m_DataType = Constants.TagId.SNMPV2TRAPPDU;
            m_childrenList = new List<ITlvComponent>();
        }
    }

    /// <summary>
    /// Unsigned 32-bit tick count leaf, built like Counter32 but tagged 0x43.
    /// </summary>
    public class TimeTicks : AbstractPrimitiveTlv
    {
        private uint m_value;

        public uint Value
        {
            get
            {
                return m_value;
            }
        }

        public TimeTicks(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.TIMETICKS;
            // The value span is decoded as an unsigned 32-bit number.
            m_value = m_tlvBitConverter.ToUInt32(i_message, i_messageOffset, i_messageLength);
        }

        public TimeTicks(uint i_value)
        {
            m_DataType = Constants.TagId.TIMETICKS;
            m_value = i_value;
        }

        public override byte[] ToByteArray()
        {
            var converter = new TlvBitConverter();

            var values = converter.GetBytes(m_value);
            var lengths = converter.GetBytesFromLength((uint)values.Length);
            var dataTypes = converter.GetBytesFromTagId((uint)m_DataType);

            var tlv = new byte[dataTypes.Length + lengths.Length + values.Length];
            for (int i = 0; i < dataTypes.Length; i++)
            {
                tlv[i] = dataTypes[i];
            }
            for (int i = 0; i < lengths.Length; i++)
            {
                tlv[dataTypes.Length + i] = lengths[i];
            }
            for (int i = 0; i < values.Length; i++)
            {
                tlv[dataTypes.Length + lengths.Length + i] = values[i];
            }

            return tlv;
        }
    }

    /// <summary>
    /// Constructed trap PDU node tagged 0xA4, built like the other PDUs.
    /// </summary>
    public class TrapPdu : AbstractConstructorTlv
    {
        public TrapPdu(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            m_DataType = Constants.TagId.TRAPPDU;
            m_childrenList = m_tlvFactory.CreateList(i_message, i_messageOffset, i_messageLength);
        }

        public TrapPdu()
        {
            m_DataType = Constants.TagId.TRAPPDU;
            m_childrenList = new List<ITlvComponent>();
        }
    }
}
