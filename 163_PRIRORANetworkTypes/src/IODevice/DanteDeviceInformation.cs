/*
 * Serializable description of one Dante device: an optional index, a name and a classification,
 * all read-only after construction.
 */
using ProtoBuf;
using System.Runtime.Serialization;


namespace PRIRORA.NetworkTypes.IODevice
{
	[DataContract, ProtoContract]
	public class DanteDeviceInformation
	{
		public DanteDeviceInformation(int? index, string name, Classification classification)
		{
			Index = index;
			Name = name;
			Classification = classification;
		}

		/// <summary>
		/// Parameterless constructor for the serializers. Fields that are not sent keep their
		/// defaults, an empty name and Classification.None.
		/// </summary>
		private DanteDeviceInformation()
		{ }

		[DataMember, ProtoMember(1)]
		public int? Index { get; private set; }

		[DataMember, ProtoMember(2)]
		public string Name { get; private set; } = string.Empty;

		[DataMember, ProtoMember(3)]
		public Classification Classification { get; private set; } = Classification.None;
	}
}
