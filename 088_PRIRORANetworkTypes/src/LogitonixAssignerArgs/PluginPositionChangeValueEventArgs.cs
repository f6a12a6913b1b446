/*
 * Carries a source and a destination strip position as a serializable event argument; the values
 * live in private fields serialized under tags 1 and 2 and are exposed read-only.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
	[DataContract]
	[ProtoContract]
	public class PluginPositionChangeValueEventArgs : ValueEventArgs
	{
		[DataMember]
		[ProtoMember(1)]
		int m_sourceStripPos;

		[DataMember]
		[ProtoMember(2)]
		int m_destStripPos;

		public PluginPositionChangeValueEventArgs(int sourceStripPos, int destStripPos)
		{
			m_sourceStripPos = sourceStripPos;
			m_destStripPos = destStripPos;
		}

		/// <summary>
		/// Leaves both positions at 0 for deserializers.
		/// </summary>
		public PluginPositionChangeValueEventArgs()
		{

		}

		public int SourceStripPosition => m_sourceStripPos;

		public int DestinationStripPosition => m_destStripPos;

		public override string ToString()
		{
			return $"Source {SourceStripPosition} Dest {DestinationStripPosition}";
		}
	}
}
