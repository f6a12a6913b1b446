/*
 * Abstract base holding a grid position and row and column spans for a meter bridge slot.
 * XmlInclude and ProtoInclude register the two subtypes, so serializers can write and rebuild them
 * through a SlotConfig reference, and in protobuf tags 100 and 101 select the subtype.
 */
using ProtoBuf;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{
	[Serializable]
	[XmlInclude(typeof(PathMeterSlotConfig))]
	[XmlInclude(typeof(FxSlotConfig))]
	[DataContract]
	[ProtoContract]
	[ProtoInclude(100, typeof(PathMeterSlotConfig))]
	[ProtoInclude(101, typeof(FxSlotConfig))]
	public abstract class SlotConfig
	{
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

		protected SlotConfig()
		{
		}
	}
}
