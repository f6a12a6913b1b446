/*
 * A project memento holding one flag, monitor mode, as protobuf field 1.
 */
using System.Runtime.Serialization;
using ProtoBuf;


namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class MonitorModeMemento : ProjectMemento
    {
        [DataMember]
        [ProtoMember(1)]
        public bool MonitorMode { get; set; }
    }
}
