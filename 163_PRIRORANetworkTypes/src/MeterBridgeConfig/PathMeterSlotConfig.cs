/*
 * Slot config for a path meter that adds a source regularity and regular number to the grid
 * position inherited from SlotConfig.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{
    [DataContract, ProtoContract]
    public class PathMeterSlotConfig : SlotConfig
    {
        public PathMeterSlotConfig() { }

        public PathMeterSlotConfig(int row, int column, int rowSpan = 1, int columnSpan = 1, AssignerRegularity sourceRegularity = AssignerRegularity.NotSet, int sourceRegular = 0)
        {
            Row = row;
            Column = column;
            RowSpan = rowSpan;
            ColumnSpan = columnSpan;
            SourceRegularity = sourceRegularity;
            SourceRegular = sourceRegular;
        }

        /// <summary>
        /// These protobuf tags, 1 to 3, do not clash with the base class tags, because protobuf-net
        /// nests subtype fields under the ProtoInclude tag.
        /// </summary>
        [DataMember, ProtoMember(1), XmlIgnore]
        public AssignerRegularity SourceRegularity { get; set; }

        [DataMember, ProtoMember(2), XmlAttribute("SourceRegularity")]
        public string SourceRegularityString
        {
            get => SourceRegularity.ToString();
            // The XML attribute holds the enum name. Enum.Parse throws on null or unknown names.
            set => SourceRegularity = (AssignerRegularity)Enum.Parse(typeof(AssignerRegularity), value);
        }

        [DataMember, ProtoMember(3), XmlAttribute]
        public int SourceRegular { get; set; }
    }
}
