/*
 * Stage box settings with only an ADC settings array, which is set to an empty array on
 * construction.
 */
using System;
using System.Runtime.Serialization;

using ProtoBuf;

namespace PRIRORA.NetworkTypes.IODevice.StageBox
{
	[DataContract]
	[ProtoContract]
	public class MlI32Settings : StageBoxSettingsBase, StageBox.IHasAdcSettings
	{
		[DataMember]
		[ProtoMember(1)]
		public AdcSettings[] Adcs { get; set; }

		public MlI32Settings()
		{
			Adcs = Array.Empty<AdcSettings>();
		}
	}
}
