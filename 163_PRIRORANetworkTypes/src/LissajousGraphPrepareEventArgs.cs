/*
 * Carries the axis labels, starting meter entry and point count for a Lissajous graph, serialized
 * by both protobuf-net and DataContract; with no Clone override, copying is left to the base
 * class.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
	[ProtoContract]
	[DataContract]
	public class LissajousGraphPrepareEventArgs : PrepareEventArgs
	{
		public LissajousGraphPrepareEventArgs()
			: base()
		{
		}

		[DataMember]
		[ProtoMember(1)]
		public string XLabel { get; set; }

		[ProtoMember(2)]
		[DataMember]
		public string YLabel { get; set; }

		[DataMember]
		[ProtoMember(3)]
		public MeterEntry FirstGraphMeterEntry { get; set; }

		[ProtoMember(4)]
		[DataMember]
		public int NumGraphPoints { get; set; }
	}
}
