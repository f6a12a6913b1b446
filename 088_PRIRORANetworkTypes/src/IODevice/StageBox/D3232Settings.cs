using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.IODevice.StageBox
{
	/// <summary>
	/// Settings for the D3232 stage box, which has RENSAVIA pair inputs and outputs.
	/// </summary>
	[DataContract]
	[ProtoContract]
	public class D3232Settings : StageBoxSettingsBase, StageBox.IHasRensaviaInputPairSettings, StageBox.IHasRensaviaOutputPairSettings
	{
		[DataMember]
		[ProtoMember(1)]
		public RensaviaInputPairSettings[] RensaviaInputs { get; set; }

		[DataMember]
		[ProtoMember(2)]
		public RensaviaOutputPairSettings[] RensaviaOutputs { get; set; }

		/// <summary>
		/// The arrays start empty, not null, so enumerating them never needs a null check.
		/// </summary>
		public D3232Settings()
		{
			RensaviaInputs = Array.Empty<RensaviaInputPairSettings>();
			RensaviaOutputs = Array.Empty<RensaviaOutputPairSettings>();
		}
	}
}
