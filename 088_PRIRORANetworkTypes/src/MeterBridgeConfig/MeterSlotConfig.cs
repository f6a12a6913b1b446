/*
 * Holds one meter bridge slot: its grid row and column, its row and column spans, and the source
 * regularity and regular it shows, serializable as XML attributes, DataContract and protobuf. It
 * does not derive from SlotConfig, so its members are separate from those of PathMeterSlotConfig.
 */
using System;
using ProtoBuf;
using System.Reflection;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{
	[Obfuscation(Exclude = true, Feature = "renaming")]
	[DataContract]
	[ProtoContract]
	[Serializable]
	public class MeterSlotConfig
	{
		// The following have to be read/write for serialization
		[XmlAttribute]
		[DataMember]
		[ProtoMember(1)]
		public int Row { get; set; }

		[XmlAttribute]
		[DataMember]
		[ProtoMember(2)]
		public int Column { get; set; }

		[XmlAttribute]
		[DataMember]
		[ProtoMember(3)]
		public int RowSpan { get; set; }

		[XmlAttribute]
		[DataMember]
		[ProtoMember(4)]
		public int ColumnSpan { get; set; }

		/// <summary>
		/// Under DataContract and protobuf the same value is also written as the string at tag 6,
		/// so it travels twice.
		/// </summary>
		[XmlIgnore]
		[DataMember]
		[ProtoMember(5)]
		public AssignerRegularity SourceRegularity { get; set; }

		/// <summary>
		/// XML stores the enum name under the SourceRegularity attribute; the setter throws on null
		/// or on a name that is not an AssignerRegularity member.
		/// </summary>
		[XmlAttribute("SourceRegularity")]
		[DataMember]
		[ProtoMember(6)]
		public string SourceRegularityString 
		{
			get
			{
				return this.SourceRegularity.ToString();
			}
			set
			{
				this.SourceRegularity = (AssignerRegularity)Enum.Parse(
					typeof(AssignerRegularity), value);
			}
		}

		[XmlAttribute]
		[DataMember]
		[ProtoMember(7)]
		public int SourceRegular { get; set; }

		public MeterSlotConfig()
		{
		}

		public MeterSlotConfig(
			int row,
			int column,
			int rowSpan = SpanDisplayItem.DefaultRowSpan,
			int columnSpan = SpanDisplayItem.DefaultColumnSpan,
			AssignerRegularity sourceRegularity = AssignerRegularity.NotSet,
			int sourceRegular = 0)
		{
			this.Row = row;
			this.Column = column;
			this.RowSpan = rowSpan;
			this.ColumnSpan = columnSpan;
			this.SourceRegularity = sourceRegularity;
			this.SourceRegular = sourceRegular;
		}
	}
} // namespace PRIRORA.NetworkTypes.MeterBridgeConfig
