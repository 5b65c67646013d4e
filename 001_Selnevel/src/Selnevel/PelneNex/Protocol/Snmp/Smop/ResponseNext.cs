/*
 * A serializable data contract whose only member is Name.
 */
using System;
using System.Runtime.Serialization;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop {
    [ Serializable ]
    [ DataContract ]
    public class ResponseNext {
        [ DataMember ]
        public string Name { get; set; }
    }
}
