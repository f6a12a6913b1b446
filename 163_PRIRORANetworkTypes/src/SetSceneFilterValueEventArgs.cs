/*
 * Base for batched scene filter updates, holding a FilterUpdateMode and a list of
 * FilterUpdateItem. Its store and recall subclasses are registered for both protobuf (tags 100 and
 * 101) and data contract serialisation.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
	[ProtoContract]
	[ProtoInclude(100, typeof(SetSceneStoreValueEventArgs))]
	[ProtoInclude(101, typeof(SetSceneRecallValueEventArgs))]
	[DataContract]
	[KnownType(typeof(SetSceneStoreValueEventArgs))]
	[KnownType(typeof(SetSceneRecallValueEventArgs))]
	public class SetSceneFilterValueEventArgs : ValueEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		private List<FilterUpdateItem> m_batchList;
		[ProtoMember(2)]
		[DataMember]
		private FilterUpdateMode m_mode;


		public SetSceneFilterValueEventArgs(FilterUpdateMode mode, IEnumerable<FilterUpdateItem> batchItems)
		{
			// Copies the items, so later changes to the source sequence do not alter the batch,
			// and a null sequence throws.
			m_batchList = new List<FilterUpdateItem>(batchItems);
			m_mode = mode;
		}

		// Required parameterless constructor for Protobuf.
		public SetSceneFilterValueEventArgs()
		{
			m_batchList = new List<FilterUpdateItem>();
		}

		public IEnumerable<FilterUpdateItem> BatchList => m_batchList;

		public FilterUpdateMode UpdateMode => m_mode;

	}
}
