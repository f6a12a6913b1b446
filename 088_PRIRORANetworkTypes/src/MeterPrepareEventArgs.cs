/*
 * Describes per-source meter setup for the prepare step. Each SourceInfo pairs a meter entry with
 * formatting info, next to an overload display mode and two flags that say whether ballistics and
 * dB conversion were already applied. Protobuf carries the inheritance through includes at tag
 * 100: MeterPluginPrepareEventArgs under this class and DspPeakSourceInfo under SourceInfo.
 * ToString combines the base text, the sources and the overload mode.
 */
namespace PRIRORA.NetworkTypes
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using System.Runtime.Serialization;

    using ProtoBuf;
    using PRIRORA.UtilsLib;

    [ProtoContract]
    [DataContract]
    [ProtoInclude(100, typeof(MeterPluginPrepareEventArgs))]
    public class MeterPrepareEventArgs : PrepareEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private List<SourceInfo> m_sourceInfoList = new List<SourceInfo>();

        /// <summary>
        /// The getter returns the live list, so callers edit the sources in place; the setter
        /// replaces the whole list.
        /// </summary>
        public List<SourceInfo> SourceInfoList
        {
            get { return m_sourceInfoList; }
            set { m_sourceInfoList = value; }
        }

        /// <summary>
        /// Reads Count directly, so the list must not be null.
        /// </summary>
        public int NumMeterSources => m_sourceInfoList.Count;

        [DataMember]
        [ProtoMember(2)]
        private MeterOverloadDisplayMode m_meterOverloadDisplayMode;

        public MeterOverloadDisplayMode MeterOverloadDisplayMode
        {
            get { return m_meterOverloadDisplayMode; }
            set { m_meterOverloadDisplayMode = value; }
        }

        [DataMember]
        [ProtoMember(3)]
        private bool m_ballisticsAlreadyApplied;

        public bool BallisticsAlreadyApplied
        {
            get { return m_ballisticsAlreadyApplied; }
            set { m_ballisticsAlreadyApplied = value; }
        }

        [DataMember]
        [ProtoMember(4)]
        private bool m_valuesAlreadydB;

        public bool ValuesAlreadydB
        {
            get { return m_valuesAlreadydB; }
            set { m_valuesAlreadydB = value; }
        }

        [DataContract]
        [ProtoContract]
        [ProtoInclude(100, typeof(DspPeakSourceInfo))]
        public class SourceInfo : ICloneable
        {
            [DataMember]
            [ProtoMember(1)]
            private MeterEntry m_meterEntry;

            [DataMember]
            [ProtoMember(2)]
            private MeterSourceFormattingInfo m_formattingInfo;

            public MeterEntry MeterEntry => m_meterEntry;
            public MeterSourceFormattingInfo FormattingInfo => m_formattingInfo;

            public SourceInfo(MeterEntry meterEntry, MeterSourceFormattingInfo sourceFormattingInfo)
            {
                m_meterEntry = meterEntry;
                m_formattingInfo = sourceFormattingInfo;
            }

            public SourceInfo()
            {
            }

            /// <summary>
            /// Virtual and memberwise, so a DspPeakSourceInfo clones as a DspPeakSourceInfo, and
            /// its extra entry is copied by value.
            /// </summary>
            public virtual object Clone()
            {
                return MemberwiseClone();
            }

            public override string ToString()
            {
                // Prints the meter entry through its own ToString, then the formatting label in
                // single quotes.
                return string.Format(CultureInfo.InvariantCulture, "MeterEntry {0}, '{1}'"
                    , this.MeterEntry, this.FormattingInfo.Label);
            }
        }

        [DataContract]
        [ProtoContract]
        public class DspPeakSourceInfo : SourceInfo
        {
            /// <summary>
            /// Tag 1 here lives in the subtype's own protobuf scope, so it does not clash with tag
            /// 1 on the base SourceInfo.
            /// </summary>
            [DataMember]
            [ProtoMember(1)]
            public MeterEntry DspPeakMeterEntry { get; private set; }

            /// <summary>
            /// Passes the main entry and the formatting to the base, and keeps the DSP peak entry
            /// as a separate meter.
            /// </summary>
            public DspPeakSourceInfo(MeterEntry dspPeakMeterEntry, MeterEntry meterEntry, MeterSourceFormattingInfo sourceFormattingInfo)
                : base(meterEntry, sourceFormattingInfo)
            {
                this.DspPeakMeterEntry = dspPeakMeterEntry;
            }

            public DspPeakSourceInfo() { }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.ToString());
            sb.Append(" Sources: ");
            sb.Append(m_sourceInfoList.AsString());
            sb.Append(" Overload Display Mode: " + this.MeterOverloadDisplayMode.ToString());

            return sb.ToString();
        }
    }
}
