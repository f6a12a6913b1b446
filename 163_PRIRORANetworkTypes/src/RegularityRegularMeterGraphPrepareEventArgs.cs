/*
 * Extends the meter graph prepare args with a regularity and a regular number, which default to
 * NotSet and 0, and appends both to the base text in ToString. It is sent in place of its base
 * through protobuf-net include tag 100.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
	[DataContract]
	[ProtoContract]
	public class RegularityRegularMeterGraphPrepareEventArgs : MeterGraphPrepareEventArgs
	{
		public RegularityRegularMeterGraphPrepareEventArgs()
			: base()
		{
			Regularity = AssignerRegularity.NotSet;
			Regular = 0;
		}

		public RegularityRegularMeterGraphPrepareEventArgs(AssignerRegularity regularity, int regular)
			: base()
		{
			Regularity = regularity;
			Regular = regular;
		}

		[DataMember]
		[ProtoMember(1)]
		public AssignerRegularity Regularity { get; set; }

		[DataMember]
		[ProtoMember(2)]
		public int Regular { get; set; }

		public override string ToString()
		{
			return base.ToString() + " " + Regularity.ToString() + " " + Regular.ToString();
		}

	}
}
