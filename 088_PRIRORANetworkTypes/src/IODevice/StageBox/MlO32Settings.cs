/*
 * Stage box settings with only a DAC settings array, which is set to an empty array on
 * construction.
 */
using System;
using System.Runtime.Serialization;

using ProtoBuf;

namespace PRIRORA.NetworkTypes.IODevice.StageBox
{
	[DataContract]
	[ProtoContract]
	public class MlO32Settings : StageBoxSettingsBase, StageBox.IHasDacSettings
	{
		[DataMember]
		[ProtoMember(1)]
		public DacSettings[] Dacs { get; set; }

		public MlO32Settings()
		{
			Dacs = Array.Empty<DacSettings>();
		}
	}
}
