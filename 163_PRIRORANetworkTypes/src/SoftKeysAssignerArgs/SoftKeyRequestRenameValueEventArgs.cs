/*
 * Asks for the soft key at Index within Group to be renamed to NewName, serialized through
 * DataContract and protobuf-net tags 1 to 3.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.SoftKeysAssignerArgs
{
	[DataContract]
    [ProtoContract]
	public class SoftKeyRequestRenameValueEventArgs : ValueEventArgs
	{
		public SoftKeyRequestRenameValueEventArgs(SoftKeyGroupId group, int index, string newName)
		{
			Group = group;
			Index = index;
			NewName = newName;
		}

		/// <summary>
		/// Leaves Group, Index and NewName at their defaults, for deserialization.
		/// </summary>
		public SoftKeyRequestRenameValueEventArgs()
		{
		}

		[DataMember]
        [ProtoMember(1)]
		public SoftKeyGroupId Group { get; set; }

		[DataMember]
        [ProtoMember(2)]
		public int Index { get; set; }

		[DataMember]
        [ProtoMember(3)]
		public string NewName { get; set; }
	}
}
