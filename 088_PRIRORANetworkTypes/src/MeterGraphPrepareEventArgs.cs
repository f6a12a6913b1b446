/*
 * Describes graph sources for the prepare step: each SourceInfo names a first meter entry, a meter
 * count and formatting info. The RegularityRegularMeterGraphPrepareEventArgs subtype is registered
 * with both serializers, under protobuf tag 100 and as a data-contract known type. Clone gives the
 * copy its own list of cloned SourceInfo entries.
 */
namespace PRIRORA.NetworkTypes
{
    using System;
    using System.Collections.Generic;

    using System.Runtime.Serialization;

    using ProtoBuf;

    [DataContract]
    [ProtoInclude(100, typeof(RegularityRegularMeterGraphPrepareEventArgs))]
    [ProtoContract]
    [KnownType(typeof(RegularityRegularMeterGraphPrepareEventArgs))]
    public class MeterGraphPrepareEventArgs : PrepareEventArgs
    {
        /// <summary>
        /// Reads Count directly, so the list must not be null.
        /// </summary>
        public int NumGraphSources => m_sourceInfoList.Count;

        [DataMember]
        [ProtoMember(1)]
        private List<SourceInfo> m_sourceInfoList = new List<SourceInfo>();

        public List<SourceInfo> SourceInfoList => m_sourceInfoList;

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

            public MeterEntry FirstMeter => m_firstMeter;
            public int NumMeters => m_numMeters;
            public MeterSourceFormattingInfo FormattingInfo => m_formattingInfo;

            public SourceInfo(MeterEntry firstMeter, int numMeters, MeterSourceFormattingInfo sourceFormattingInfo)
            {
                m_firstMeter = firstMeter;
                m_numMeters = numMeters;
                m_formattingInfo = sourceFormattingInfo;
            }

            public SourceInfo()
            {
            }

            public virtual object Clone()
            {
                // A field-by-field copy is enough because MeterEntry and MeterSourceFormattingInfo
                // are structs copied by value. A subclass gets a copy of its own runtime type.
                return MemberwiseClone();
            }
        }

        public override object Clone()
        {
            var clone = base.Clone();

            // The check also passes for a derived type such as the registered subtype, whose copy
            // likewise gets its own list of cloned sources. Any other result is returned exactly
            // as the base produced it.
            if (clone is MeterGraphPrepareEventArgs)
            {
                var meterGraphPrepareEventArgs = clone as MeterGraphPrepareEventArgs;
                if (meterGraphPrepareEventArgs != null)
                {
                    meterGraphPrepareEventArgs.m_sourceInfoList = new List<SourceInfo>(m_sourceInfoList.Count);
                    m_sourceInfoList.ForEach(item => meterGraphPrepareEventArgs.m_sourceInfoList.Add((SourceInfo)item.Clone()));

                    return clone;
                }
            }

            return clone;
        }
    }
}
