/*
 * A SlotConfig whose slot shows a source regularity and regular; the constructor sets the grid
 * position and spans through the inherited setters.
 */
using ProtoBuf;
using System;
using System.Reflection;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{
    [Obfuscation(Exclude = true, Feature = "renaming")]
    [DataContract]
    [ProtoContract]
    public class PathMeterSlotConfig : SlotConfig
    {
        /// <summary>
        /// Tags restart at 1 because protobuf-net writes this subtype's members in a nested message
        /// under tag 100, which SlotConfig declares.
        /// </summary>
        [XmlIgnore]
        [DataMember]
        [ProtoMember(1)]
        public AssignerRegularity SourceRegularity { get; set; }

        /// <summary>
        /// Writes the enum name to XML; Enum.Parse in the setter throws on null or on unknown
        /// names.
        /// </summary>
        [XmlAttribute("SourceRegularity")]
        [DataMember]
        [ProtoMember(2)]
        public string SourceRegularityString
        {
            get
            {
                return SourceRegularity.ToString();
            }
            set
            {
                SourceRegularity = (AssignerRegularity)Enum.Parse(typeof(AssignerRegularity), value);
            }
        }

        [XmlAttribute]
        [DataMember]
        [ProtoMember(3)]
        public int SourceRegular { get; set; }

        public PathMeterSlotConfig()
        {
        }

        public PathMeterSlotConfig(
            int row,
            int column,
            int rowSpan = SpanDisplayItem.DefaultRowSpan,
            int columnSpan = SpanDisplayItem.DefaultColumnSpan,
            AssignerRegularity sourceRegularity = AssignerRegularity.NotSet,
            int sourceRegular = 0)
        {
            Row = row;
            Column = column;
            RowSpan = rowSpan;
            ColumnSpan = columnSpan;
            SourceRegularity = sourceRegularity;
            SourceRegular = sourceRegular;
        }
    }
}
