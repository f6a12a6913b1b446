using System;
using System.Runtime.Serialization;

using ProtoBuf;

namespace PRIRORA.NetworkTypes.IODevice
{
	/// <summary>
	/// Settings for the console's internal I/O. The limits below give capacities per kind of input
	/// or output, with RENSAVIA counted both as single channels and as pairs.
	/// </summary>
	[DataContract]
	[ProtoContract]
	public class InternalIOSettings : DeviceSettings, StageBox.IHasAdcSettings, StageBox.IHasDacSettings, StageBox.IHasRensaviaInputPairSettings, StageBox.IHasRensaviaOutputPairSettings
	{
		public const int MaxAdcs = 16;
		public const int MaxDacs = 16;
		public const int MaxRensaviaInputs = 8;
		public const int MaxRensaviaOutputs = 8;
		public const int MaxRensaviaInputPairs = 4;
		public const int MaxRensaviaOutputPairs = 4;

		/// <summary>
		/// Starts every array empty rather than null, so readers can enumerate them without checks.
		/// </summary>
		public InternalIOSettings()
		{
			Adcs = Array.Empty<AdcSettings>();
			Dacs = Array.Empty<DacSettings>();
			RensaviaInputs = Array.Empty<RensaviaInputPairSettings>();
			RensaviaOutputs = Array.Empty<RensaviaOutputPairSettings>();
		}

		[DataMember]
		[ProtoMember(1)]
		public AdcSettings[] Adcs { get; set; }

		[DataMember]
		[ProtoMember(2)]
		public DacSettings[] Dacs { get; set; }

		[DataMember]
		[ProtoMember(3)]
		public RensaviaInputPairSettings[] RensaviaInputs { get; set; }

		[DataMember]
		[ProtoMember(4)]
		public RensaviaOutputPairSettings[] RensaviaOutputs { get; set; }
	}
}
