/*
 * Carries what a meter needs before it is set up: a list of meter sources, an overload display
 * mode, and flags saying whether ballistics and dB conversion were already applied. Each source is
 * either a plain SourceInfo or a DspPeakSourceInfo that adds a second meter entry, with
 * protobuf-net tag 100 carrying the subtype. Clone rebuilds the source list from per-source
 * clones, and ToString appends the sources after the base text.
 */
using ProtoBuf;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace PRIRORA.NetworkTypes
{
	/// <summary>
	/// Contains arguments for assigner to prepare a meter, i.e. details about meter sources 
	/// </summary>
	/// 
	[ProtoContract]
	[DataContract]
	public class MeterPrepareEventArgs : PrepareEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		private List<SourceInfo> m_sourceInfoList = new List<SourceInfo>();

		[DataMember]
		[ProtoMember(2)]
		private MeterOverloadDisplayMode m_meterOverloadDisplayMode;

		[ProtoMember(3)]
		[DataMember]
		private bool m_ballisticsAlreadyApplied;

		[ProtoMember(4)]
		[DataMember]
		private bool m_valuesAlreadydB;

		/// Note that objects of this class will be deserialized during initial interrogation when there is no instance or object
		public MeterPrepareEventArgs()
			: base()
		{
		}

		public int NumMeterSources
		{
			get
			{
				return m_sourceInfoList.Count;
			}
		}

		public List<SourceInfo> SourceInfoList
		{
			get { return m_sourceInfoList; }
			// Setting null here would make NumMeterSources, Clone and ToString throw, since they
			// use the list without a null check.
			set { m_sourceInfoList = value; }
		}

		/// <summary>
		/// How should meter level be displayed
		/// </summary>
		public MeterOverloadDisplayMode MeterOverloadDisplayMode
		{
			get
			{
				return m_meterOverloadDisplayMode;
			}
			set
			{
				m_meterOverloadDisplayMode = value;
			}

		}

		/// <summary>
		/// True if ballistics already applied to meters
		/// </summary>
		public bool BallisticsAlreadyApplied
		{
			get
			{
				return m_ballisticsAlreadyApplied;
			}
			set
			{
				m_ballisticsAlreadyApplied = value;
			}
		}

		/// <summary>
		/// True if meter values provided in dB
		/// </summary>
		public bool ValuesAlreadydB
		{
			get
			{
				return m_valuesAlreadydB;
			}
			set
			{
				m_valuesAlreadydB = value;
			}
		}

		public override object Clone()
		{
			var clone = base.Clone() as MeterPrepareEventArgs;

			// deep copy
			clone.m_sourceInfoList = new List<SourceInfo>(this.m_sourceInfoList.Count);
			// Clone is virtual and MemberwiseClone keeps the runtime type, so DspPeakSourceInfo
			// entries stay DspPeakSourceInfo in the copy.
			this.m_sourceInfoList.ForEach((item) => clone.m_sourceInfoList.Add((SourceInfo)item.Clone()));

			return clone;
		}

		[DataContract]
		[ProtoContract]
		[ProtoInclude(100, typeof(DspPeakSourceInfo))]
		public class SourceInfo : ICloneable
		{
			[ProtoMember(1)]
			[DataMember]
			private MeterEntry m_meterEntry;

			[DataMember]
			[ProtoMember(2)]
			private MeterSourceFormattingInfo m_formattingInfo;

			public SourceInfo(MeterEntry meterEntry, MeterSourceFormattingInfo sourceFormattingInfo)
			{
				m_meterEntry = meterEntry;
				m_formattingInfo = sourceFormattingInfo;

			}

			public SourceInfo()
			{
			}

			public MeterEntry MeterEntry
			{
				get { return m_meterEntry; }
			}

			public MeterSourceFormattingInfo FormattingInfo
			{
				get { return m_formattingInfo; }
			}

			public virtual object Clone()
			{
				return (SourceInfo)this.MemberwiseClone();
			}

			public override string ToString()
			{
				// Invariant culture keeps the text the same whatever the machine's locale.
				return string.Format(CultureInfo.InvariantCulture, "MeterEntry {0}, '{1}'", MeterEntry, this.FormattingInfo.Label);
			}
		}

		[DataContract]
		[ProtoContract]
		public class DspPeakSourceInfo : SourceInfo
		{
			public DspPeakSourceInfo(MeterEntry dspPeakMeterEntry, MeterEntry meterEntry, MeterSourceFormattingInfo sourceFormattingInfo)
				: base(meterEntry, sourceFormattingInfo)
			{
				DspPeakMeterEntry = dspPeakMeterEntry;
			}

			public DspPeakSourceInfo() : base()
			{}

			/// <summary>
			/// Tag 1 here does not clash with the base class's tag 1, because protobuf-net keeps a
			/// derived type's fields in their own sub-message reached through the include tag.
			/// </summary>
			[DataMember]
			[ProtoMember(1)]
			public MeterEntry DspPeakMeterEntry { get; private set; }
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(base.ToString());
			sb.Append(" Sources: ");
			// The AsString extension from PRIRORA.UtilsLib formats the source list, which is
			// placed after the base text and a Sources label.
			sb.Append(m_sourceInfoList.AsString());
			return sb.ToString();
		}
	}
}
