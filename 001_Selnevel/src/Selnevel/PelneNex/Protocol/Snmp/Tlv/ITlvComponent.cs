using System.Collections.Generic;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// One node of a TLV tree: a primitive value or a constructed element with children.
    /// </summary>
    public interface ITlvComponent : IEnumerable<ITlvComponent>
    {
        void Add(ITlvComponent i_iTlvComponent);

        IList<ITlvComponent> GetChildrenList();

        int GetDataType();

        int GetLentghInByteArray();

        byte[] ToByteArray();

        bool HasChild();
    }
}
