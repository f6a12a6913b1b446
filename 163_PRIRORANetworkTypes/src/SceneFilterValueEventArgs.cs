/*
 * Carries scene store and recall flags, each nested as AssignerRegularity, then AutoSection, then
 * int to bool. It also holds a list of hidden sections and a flag asking for the data table to be
 * refreshed. The public constructor keeps the caller's collections as given, so any of them may be
 * null. The private constructor starts both maps empty and leaves the hidden list null, and
 * ToString reports only counts and null markers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
	[ProtoContract]
	[DataContract]
	public class SceneFilterValueEventArgs : ValueEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		private Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> m_store;

		[ProtoMember(2)]
		[DataMember]
		private Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> m_recall;

		[ProtoMember(3)]
		[DataMember]
		private List<AutoSection> m_hiddenSections;

		[ProtoMember(4)]
		[DataMember]
		private bool m_refreshDataTable;

		// Required parameterless constructor for Protobuf
		private SceneFilterValueEventArgs()
		{
			m_store = new Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>>();
			m_recall = new Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>>();
		}

		public SceneFilterValueEventArgs(Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> store,
			Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> recall, List<AutoSection> hiddenSections, bool refreshDataTable)
		{
			// Stored by reference, with no copy made.
			m_store = store;
			m_recall = recall;
			m_hiddenSections = hiddenSections;
			m_refreshDataTable = refreshDataTable;
		}

		public Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> Store => m_store;

		public Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> Recall => m_recall;

		public List<AutoSection> HiddenSections => m_hiddenSections;

		public bool RefreshDataTable => m_refreshDataTable;

		public override string ToString()
		{
			var sb = new StringBuilder(base.ToString());
			if (m_store != null)
			{
				// Count is the number of regularity keys, not the number of individual flags.
				sb.Append(" Store dict count ").Append(m_store.Count);
			}
			else
			{
				sb.Append(" Store dict NULL!");
			}

			if (m_recall != null)
			{
				sb.Append(" Recall dict count ").Append(m_recall.Count);
			}
			else
			{
				sb.Append(" Recall dict NULL!");
			}

			if (m_hiddenSections != null)
			{
				sb.Append(" Hidden sections ").Append(m_hiddenSections.Count);
			}
			else
			{
				sb.Append(" Hidden sections NULL.");
			}

			// StringBuilder appends a bool as True or False.
			sb.Append(" Refresh Data Table - ").Append(m_refreshDataTable);
			return sb.ToString();
		}

	}
}
