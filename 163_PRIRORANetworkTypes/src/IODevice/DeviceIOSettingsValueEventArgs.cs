using ProtoBuf;
using System.Runtime.Serialization;


namespace PRIRORA.NetworkTypes.IODevice
{
	/// <summary>
	/// Event args which represent device I/O configuration changes
	/// such as labels names or levels and so on.
	/// </summary>
	[DataContract, ProtoContract]
	[KnownType(typeof(AdcSettings))]
	[KnownType(typeof(DacSettings))]
	[KnownType(typeof(RensaviaInputPairSettings))]
	[KnownType(typeof(RensaviaOutputPairSettings))]
	public class DeviceIOSettingsValueEventArgs : ValueEventArgs
	{
		public DeviceIOSettingsValueEventArgs()
		{ }

		[ProtoMember(1)]
		[DataMember]
		public int DeviceIndex { get; set; }

		/// <summary>
		/// DynamicType makes protobuf-net write the runtime type with the value; the KnownType list
		/// covers the data contract serialiser.
		/// </summary>
		[ProtoMember(2, DynamicType = true), DataMember]
		public object Settings { get; set; }

		[DataMember]
		[ProtoMember(3)]
		public int SettingsIndex { get; set; }
	}
}
