/*
 * Settings for a stage box holding both ADC and DAC settings arrays. The constructor starts both
 * as empty arrays, so neither is null on a new instance.
 */
using System;
using System.Runtime.Serialization;

using ProtoBuf;

namespace PRIRORA.NetworkTypes.IODevice.StageBox
{
	[DataContract]
	[ProtoContract]
	public class Ml3232Settings : StageBoxSettingsBase, StageBox.IHasAdcSettings, StageBox.IHasDacSettings
	{
		[DataMember]
		[ProtoMember(1)]
		public AdcSettings[] Adcs { get; set; }

		[DataMember]
		[ProtoMember(2)]
		public DacSettings[] Dacs { get; set; }

		public Ml3232Settings()
		{
			Adcs = Array.Empty<AdcSettings>();
			Dacs = Array.Empty<DacSettings>();
		}
	}
}
