/*
 * Adds a nullable store flag to a batched scene filter update. The flag is protobuf member 1 of
 * this subclass, which protobuf-net numbers apart from the base members. The five-argument
 * constructor builds a one-item batch from a nullable regular, regularity and section.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
	/// <summary>
	/// Updated variant of the Set Scene Store Event Args 
	/// for supporting ProtocolVersion 5.x
	/// </summary>
	[ProtoContract]
	[DataContract]
	public class SetSceneStoreValueEventArgs : SetSceneFilterValueEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		private Nullable<bool> m_store;

		public SetSceneStoreValueEventArgs(FilterUpdateMode mode, IEnumerable<FilterUpdateItem> batchItems, Nullable<bool> store)
			: base(mode, batchItems)
		{
			m_store = store;
		}

		public SetSceneStoreValueEventArgs(FilterUpdateMode mode, Nullable<int> regular, Nullable<AssignerRegularity> regularity, Nullable<AutoSection> section, Nullable<bool> store)
			: this(mode, new List<FilterUpdateItem>() {new FilterUpdateItem(regular, regularity, section)}, store)
		{

		}

		public SetSceneStoreValueEventArgs()
		{

		}

		public Nullable<bool> Store => m_store;
	}
}
