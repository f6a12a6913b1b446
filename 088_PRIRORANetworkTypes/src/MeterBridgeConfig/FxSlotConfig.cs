/*
 * Adds an integer RackSlot to SlotConfig, written as an XML attribute and as DataContract and
 * protobuf member 1.
 */
using System;
using System.Xml.Serialization;
using System.Reflection;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{
    [Obfuscation(Exclude = true, Feature = "renaming")]
    [DataContract]
    [ProtoContract]
    public class FxSlotConfig : SlotConfig
    {
        [XmlAttribute]
        [DataMember]
        [ProtoMember(1)]
        public Int32 RackSlot { get; set; }
    }
}
