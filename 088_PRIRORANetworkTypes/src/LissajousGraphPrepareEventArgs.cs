/*
 * Carries the two axis labels, the first graph meter entry and the graph point count used to
 * prepare a Lissajous graph, under protobuf tags 1 to 4 and as a data contract.
 */
namespace PRIRORA.NetworkTypes
{
    using System.Runtime.Serialization;
    using ProtoBuf;

    [ProtoContract]
    [DataContract]
    public class LissajousGraphPrepareEventArgs : PrepareEventArgs
    {
        [ProtoMember(1)]
        [DataMember]
        public string XLabel { get; set; }

        [ProtoMember(2)]
        [DataMember]
        public string YLabel { get; set; }

        [ProtoMember(3)]
        [DataMember]
        public MeterEntry FirstGraphMeterEntry { get; set; }

        [ProtoMember(4)]
        [DataMember]
        public int NumGraphPoints { get; set; }
    }
}
