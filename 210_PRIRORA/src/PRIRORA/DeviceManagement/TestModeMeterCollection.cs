/*
 * Lists meters as name and segment-count pairs for test mode. Every constructor ends in the
 * MeterControlInfo array overload, which copies its input, so later changes to a passed array are
 * not seen.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.DeviceManagement
{
    public class TestModeMeterCollection
    {
        private readonly IReadOnlyList<MeterControlInfo> _meterControlInfos;

        /// <summary>
        /// With no meters, TotalSegments is zero.
        /// </summary>
        public TestModeMeterCollection() : this(System.Array.Empty<MeterControlInfo>())
        {
        }

        public TestModeMeterCollection(MeterInfo meterInfo)
            : this(new MeterControlInfo(meterInfo))
        {
        }

        public TestModeMeterCollection(MeterControlInfo meterControlInfo)
            : this(new[]{meterControlInfo})
        {
        }

        public TestModeMeterCollection(params MeterInfo[] meterInfos)
            : this(meterInfos.Select(mi => new MeterControlInfo(mi)).ToArray())
        {
        }

        public TestModeMeterCollection(params MeterControlInfo[] meterControlInfos)
        {
            _meterControlInfos = meterControlInfos.ToArray();
        }

        /// <summary>
        /// Sums the counts across entries, e.g. meters of 10 and 8 segments give 18.
        /// </summary>
        public int TotalSegments => _meterControlInfos.Sum(mi => mi.NumSegments);

        public IReadOnlyList<MeterControlInfo> MeterControlInfos => _meterControlInfos;

        public class MeterControlInfo
        {
            private readonly string _name;
            private readonly int _numSegments;
            
            public MeterControlInfo(string name, int numSegments)
            {
                _name = name;
                _numSegments = numSegments;
            }
            
            /// <summary>
            /// Reads SegmentCount, so a MeterInfo with null Segments throws here.
            /// </summary>
            public MeterControlInfo(MeterInfo meterInfo) : this(meterInfo.Name, meterInfo.SegmentCount)
            {
            }
            
            /// <summary>
            /// Merges several meters into one entry under the given name, with their combined
            /// segment count.
            /// </summary>
            public MeterControlInfo(string name, params MeterInfo[] meterInfos) : this(name, meterInfos.Sum(mi => mi.SegmentCount))
            {
            }
            
            public string Name => _name;

            public int NumSegments => _numSegments;
        }
    }
}
