using System;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Factory {

    /// <summary>
    /// SNMPプロトコルメッセージの構造が不適切の場合の例外
    /// </summary>
    [Serializable]
    public class StructureException : Exception {

    }

}
