/*
 * Adds no members; its type alone marks these DeviceSettings, under ProtoInclude tag 100.
 */
using ProtoBuf;
using System.Runtime.Serialization;


namespace PRIRORA.NetworkTypes.IODevice
{
	[DataContract, ProtoContract]
	public class GenericMadiDeviceSettings : DeviceSettings
	{
		public GenericMadiDeviceSettings()
		{ }
	}
}
