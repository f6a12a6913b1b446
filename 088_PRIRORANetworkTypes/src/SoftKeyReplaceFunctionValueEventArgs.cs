using System;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes;
// This is clearly derived from int we just need to be compatible with other messages.
// ReSharper disable once InconsistentNaming
using int32_t = System.Int32;
namespace PRIRORA.NetworkTypes
{
	/// <summary>
	/// Carries a slot index, the menu item for it, and whether functions are reapplied, as protobuf
	/// fields 1 to 3.
	/// </summary>
	[DataContract]
	[ProtoContract]
	public class SoftKeyReplaceFunctionValueEventArgs : ValueEventArgs
	{
		[DataMember]
		[ProtoMember(1)]
		public int Index { get; private set; }
		[DataMember]
		[ProtoMember(2)]
		public MiscAssignerArgs.SoftKeyFunctionMenuItem Item { get; private set; }
		[DataMember]
		[ProtoMember(3)]
		public bool ReapplyFunctions { get; private set; }

		/// <summary>
		/// The item is stored as given, not copied.
		/// </summary>
		public SoftKeyReplaceFunctionValueEventArgs(int32_t index, 
			MiscAssignerArgs.SoftKeyFunctionMenuItem item, bool reapplyFunctions)
		{
			Index = index;
			Item = item;
			ReapplyFunctions = reapplyFunctions;
		}

		/// <summary>
		/// For deserializers; it leaves Item null.
		/// </summary>
		public SoftKeyReplaceFunctionValueEventArgs() { }
	}
}
