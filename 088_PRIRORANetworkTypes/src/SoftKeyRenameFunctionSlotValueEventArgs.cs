using System;
using System.Runtime.Serialization;
using ProtoBuf;
// This is clearly derived from int we just need to be compatible with other messages.
// ReSharper disable once InconsistentNaming
using int32_t = System.Int32;

namespace PRIRORA.NetworkTypes
{
	[DataContract]
	[ProtoContract]
	public class SoftKeyRenameFunctionSlotValueEventArgs : ValueEventArgs
	{
		/// <summary>
		/// Index and Name are protobuf fields 1 and 2.
		/// </summary>
		[DataMember]
		[ProtoMember(1)]
		public int Index { get; private set; }
		[DataMember]
		[ProtoMember(2)]
		public string Name { get; private set; }

		/// <summary>
		/// int32_t is an alias for int, so this takes a plain int.
		/// </summary>
		public SoftKeyRenameFunctionSlotValueEventArgs(int32_t index, string newName)
		{
			Index = index;
			Name = newName;
		}

		/// <summary>
		/// Parameterless constructor for deserializers; it leaves Name null.
		/// </summary>
		public SoftKeyRenameFunctionSlotValueEventArgs() { }
	}
}
