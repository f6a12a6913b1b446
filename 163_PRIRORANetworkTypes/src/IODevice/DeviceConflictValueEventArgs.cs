/*
 * Event payload pairing a device index with a conflict Action and Status. The properties are set
 * after construction and are serialized by both contracts.
 */
using ProtoBuf;
using System.Runtime.Serialization;


namespace PRIRORA.NetworkTypes.IODevice
{
	[DataContract, ProtoContract]
	public class DeviceConflictValueEventArgs : ValueEventArgs
	{
		public DeviceConflictValueEventArgs()
		{ }

		[DataMember, ProtoMember(1)]
		public int Index { get; set; }

		[DataMember, ProtoMember(2)]
		public Conflict.Action Action { get; set; }

		[DataMember, ProtoMember(3)]
		public Conflict.Status Status { get; set; }
	}
}
