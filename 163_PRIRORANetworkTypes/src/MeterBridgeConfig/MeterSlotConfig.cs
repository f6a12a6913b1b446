/*
 * Places one meter slot on a grid by row, column and spans, and names the source regularity and
 * regular number it shows. XmlSerializer writes the enum as a named attribute.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{
    [Serializable]
    [DataContract]
    [ProtoContract]
    public class MeterSlotConfig
    {
        public MeterSlotConfig() { }

        /// <summary>
        /// Spans default to 1 here but stay 0 with the parameterless constructor. For example, new
        /// MeterSlotConfig(0, 3) gives RowSpan 1, ColumnSpan 1, SourceRegularity NotSet and
        /// SourceRegular 0.
        /// </summary>
        public MeterSlotConfig(int row, int column, int rowSpan = 1, int columnSpan = 1, AssignerRegularity sourceRegularity = AssignerRegularity.NotSet, int sourceRegular = 0)
        {
            Row = row;
            Column = column;
            RowSpan = rowSpan;
            ColumnSpan = columnSpan;
            SourceRegularity = sourceRegularity;
            SourceRegular = sourceRegular;
        }

        [DataMember, ProtoMember(1), XmlAttribute]
        public int Row { get; set; }

        [DataMember, ProtoMember(2), XmlAttribute]
        public int Column { get; set; }

        [DataMember, ProtoMember(3), XmlAttribute]
        public int RowSpan { get; set; }

        [DataMember, ProtoMember(4), XmlAttribute]
        public int ColumnSpan { get; set; }

        [DataMember, ProtoMember(5), XmlIgnore]
        public AssignerRegularity SourceRegularity { get; set; }

        [DataMember, ProtoMember(6), XmlAttribute("SourceRegularity")]
        public string SourceRegularityString
        {
            get => SourceRegularity.ToString();
            // Enum.Parse throws on null or on a name that is not an AssignerRegularity member, and
            // the match is case-sensitive.
            set => SourceRegularity = (AssignerRegularity)Enum.Parse(typeof(AssignerRegularity), value);
        }

        [DataMember, ProtoMember(7), XmlAttribute]
        public int SourceRegular { get; set; }
    }
}
