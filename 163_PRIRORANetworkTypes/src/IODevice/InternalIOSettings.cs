/*
 * Settings for internal I/O, holding arrays of ADC, DAC, and Rensavia input and output pair
 * settings. Each array starts empty rather than null.
 */
using ProtoBuf;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using System;
using System.Runtime.Serialization;


namespace PRIRORA.NetworkTypes.IODevice
{
	[DataContract, ProtoContract]
	public class InternalIOSettings : DeviceSettings, IHasAdcSettings, IHasDacSettings, IHasRensaviaInputPairSettings, IHasRensaviaOutputPairSettings
	{
		public const int MaxAdcs = 16;
		public const int MaxDacs = 16;
		public const int MaxRensaviaInputs = 8;
		public const int MaxRensaviaOutputs = 8;
		/// <summary>
		/// Each pair limit is half its channel limit, so 8 inputs form 4 pairs. The Rensavia arrays
		/// hold pair entries, so the pair constants are the bounds that match them.
		/// </summary>
		public const int MaxRensaviaInputPairs = 4;
		public const int MaxRensaviaOutputPairs = 4;

		public InternalIOSettings()
		{
			Adcs = Array.Empty<AdcSettings>();
			Dacs = Array.Empty<DacSettings>();
			RensaviaInputs = Array.Empty<RensaviaInputPairSettings>();
			RensaviaOutputs = Array.Empty<RensaviaOutputPairSettings>();
		}

		[ProtoMember(1), DataMember]
		public AdcSettings[] Adcs { get; set; }

		[ProtoMember(2), DataMember]
		public DacSettings[] Dacs { get; set; }

		[ProtoMember(3), DataMember]
		public RensaviaInputPairSettings[] RensaviaInputs { get; set; }

		[ProtoMember(4), DataMember]
		public RensaviaOutputPairSettings[] RensaviaOutputs { get; set; }
	}
}
