/*
 * Lists the meter sources of a meter graph, each a first meter entry, a meter count and formatting
 * info, for sending over protobuf-net or DataContract. The protobuf-net include tag 100 lets a
 * RegularityRegularMeterGraphPrepareEventArgs travel in place of this type. Clone rebuilds the
 * source list from per-source clones.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
	[DataContract]
	[ProtoContract]
	[KnownType(typeof(RegularityRegularMeterGraphPrepareEventArgs))]
	[ProtoInclude(100, typeof(RegularityRegularMeterGraphPrepareEventArgs))]
	public class MeterGraphPrepareEventArgs : PrepareEventArgs
	{
		/// <summary>
		/// Serialized directly as a field; SourceInfoList exposes this same list, so callers add
		/// sources to it in place.
		/// </summary>
		[DataMember]
		[ProtoMember(1)]
		private List<SourceInfo> m_sourceInfoList = new List<SourceInfo>();

		/// <summary>
		/// Note that objects of this class will be deserialized during initial interrogation when there is no instance or object
		/// </summary>
		public MeterGraphPrepareEventArgs() : base()
		{
		}

		public int NumGraphSources
		{
			get
			{
				return m_sourceInfoList.Count;
			}
		}

		public List<SourceInfo> SourceInfoList
		{
			get
			{
				return m_sourceInfoList;
			}
		}

		public override object Clone()
		{
			object baseClone = base.Clone();
			var clone = baseClone as MeterGraphPrepareEventArgs;
			// If the base clone is not of this type, it is returned as it is, without copying the
			// source list.
			if (clone != null)
			{
				// deep copy
				clone.m_sourceInfoList = new List<SourceInfo>(this.m_sourceInfoList.Count);
				this.m_sourceInfoList.ForEach((item) => clone.m_sourceInfoList.Add((SourceInfo)item.Clone()));
				return clone;
			}
			return baseClone;
		}

		[DataContract]
		[ProtoContract]
		public class SourceInfo : ICloneable
		{
			[DataMember]
			[ProtoMember(1)]
			private MeterEntry m_firstMeter;
			
			[DataMember]
			[ProtoMember(2)]
			private int m_numMeters;

			[DataMember]
			[ProtoMember(3)]
			private MeterSourceFormattingInfo m_formattingInfo;

			public SourceInfo(MeterEntry firstMeter, int numMeters, MeterSourceFormattingInfo sourceFormattingInfo)
			{
				m_firstMeter = firstMeter;
				m_numMeters = numMeters;
				m_formattingInfo = sourceFormattingInfo;
			}

			public SourceInfo()
			{
			}

			public MeterEntry FirstMeter
			{
				get { return m_firstMeter; }
			}

			public int NumMeters
			{
				get { return m_numMeters; }
			}

			public MeterSourceFormattingInfo FormattingInfo
			{
				get { return m_formattingInfo; }
			}
		
			public virtual object Clone()
			{
				// MemberwiseClone copies the three fields as they are, so any reference-typed
				// values stay shared with the original.
				return (SourceInfo)this.MemberwiseClone();
			}
		}

	}
}
