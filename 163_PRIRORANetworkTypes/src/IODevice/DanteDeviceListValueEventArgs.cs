/*
 * Event payload holding a list of Dante device descriptions, serialized as protobuf member 1 and
 * as a DataContract member.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace PRIRORA.NetworkTypes.IODevice
{
	/// <summary>
	/// Event args containing info about Dante devices.
	/// </summary>
	[DataContract, ProtoContract]
	public class DanteDeviceListValueEventArgs : ValueEventArgs
	{
		public DanteDeviceListValueEventArgs(List<DanteDeviceInformation> danteDeviceInformation)
		{
			DanteDeviceInformationValue = danteDeviceInformation;
		}

		/// <summary>
		/// Default constructor for serializer.
		/// </summary>
		private DanteDeviceListValueEventArgs()
		{
			DanteDeviceInformationValue = null;
		}

		/// <summary>
		/// Empty is built by the private constructor, so its list is null rather than empty, and
		/// readers must allow for null.
		/// </summary>
		public static readonly DanteDeviceListValueEventArgs Empty = new DanteDeviceListValueEventArgs();

		[DataMember, ProtoMember(1)]
		public List<DanteDeviceInformation> DanteDeviceInformationValue { get; private set; }
	}
}
