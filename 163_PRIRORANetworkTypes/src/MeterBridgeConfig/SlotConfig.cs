/*
 * Abstract base holding a slot's grid position and spans. The include attributes let each
 * serializer recognize PathMeterSlotConfig and FxSlotConfig when reading a SlotConfig.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{
    [Serializable]
    [DataContract]
    [XmlInclude(typeof(PathMeterSlotConfig))]
    [XmlInclude(typeof(FxSlotConfig))]
    [ProtoContract]
    [ProtoInclude(100, typeof(PathMeterSlotConfig))]
    [ProtoInclude(101, typeof(FxSlotConfig))]
    public abstract class SlotConfig
    {
        [DataMember, ProtoMember(1), XmlAttribute]
        public int Row { get; set; }

        [DataMember, ProtoMember(2), XmlAttribute]
        public int Column { get; set; }

        [DataMember, ProtoMember(3), XmlAttribute]
        public int RowSpan { get; set; }

        [DataMember, ProtoMember(4), XmlAttribute]
        public int ColumnSpan { get; set; }
    }
}
