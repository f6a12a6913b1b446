/*
 * Carries a recall protect filter for one regular: its AssignerRegularity, int number,
 * ProtectFilterMode and one flag per AutoSection, serialised as protobuf members 1 to 4. The
 * fields are readonly, but RecallProtectFilter exposes the stored dictionary as IDictionary, so
 * its entries can still be changed.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
	[ProtoContract]
	[DataContract]
	public class RecallProtectFilterValueEventArgs : ValueEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		private readonly ProtectFilterMode m_protectFilterMode;

		[ProtoMember(2)]
		[DataMember]
		private readonly Dictionary<AutoSection, bool> m_recallProtectFilter;

		[ProtoMember(3)]
		[DataMember]
		private readonly AssignerRegularity m_regularity;

		[ProtoMember(4)]
		[DataMember]
		private readonly int m_regular;

		public RecallProtectFilterValueEventArgs(AssignerRegularity regularity, int regular, ProtectFilterMode filterMode, Dictionary<AutoSection, bool> recallFilter)
		{
			m_regularity = regularity;
			m_regular = regular;
			m_protectFilterMode = filterMode;
			// The caller's dictionary is stored, not copied, so later edits by the caller show
			// through.
			m_recallProtectFilter = recallFilter;
		}

		// required parameterless constructor for Protobuf
		private RecallProtectFilterValueEventArgs()
		{
			m_recallProtectFilter = new Dictionary<AutoSection, bool>();
		}

		public ProtectFilterMode ProtectFilterMode => m_protectFilterMode;

		public AssignerRegularity Regularity => m_regularity;

		public int Regular => m_regular;

		public IDictionary<AutoSection, bool> RecallProtectFilter => m_recallProtectFilter;

	}
}
