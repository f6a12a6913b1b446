/*
 * Adds a nullable recall flag to a batched scene filter update. The flag is protobuf member 1 of
 * this subclass, which protobuf-net numbers apart from the base members. The second constructor
 * wraps a nullable regular, regularity and section into a one-item batch.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using System;

namespace PRIRORA.NetworkTypes
{
	/// <summary>
	/// Updated variant of the Set Scene Recall Event Args 
	/// for supporting ProtocolVersion 5.x
	/// </summary>
	[ProtoContract]
	[DataContract]
	public class SetSceneRecallValueEventArgs : SetSceneFilterValueEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		private Nullable<bool> m_recall;

		public SetSceneRecallValueEventArgs(FilterUpdateMode mode, IEnumerable<FilterUpdateItem> batchItems, Nullable<bool> recall)
			: base(mode, batchItems)
		{
			m_recall = recall;
		}

		public SetSceneRecallValueEventArgs(FilterUpdateMode mode, Nullable<int> regular, Nullable<AssignerRegularity> regularity, Nullable<AutoSection> section, Nullable<bool> recall)
			: this(mode, new List<FilterUpdateItem>() {new FilterUpdateItem(regular, regularity, section)}, recall)
		{
		}

		public SetSceneRecallValueEventArgs()
		{

		}

		public Nullable<bool> Recall => m_recall;
	}
}
