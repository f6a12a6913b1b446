/*
 * Holds nullable clock source, input, sub-input and sample-rate values for one redundancy rank.
 * The rank is fixed at construction, and every value starts as null until it is assigned.
 */
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine
{
    internal class StoreType
    {
        private readonly RedundancyRank redundancyRank;
        private int? actualClockSource;
        private int? actualClockInput;
        /// <summary>
        /// Unlike the other clock fields, the sub-input is unsigned.
        /// </summary>
        private uint? actualClockSubInput;
        private double? actualSampleRate;

        public StoreType(RedundancyRank redundancyRank)
        {
            this.redundancyRank = redundancyRank;
        }

        public RedundancyRank RedundancyRank => redundancyRank;

        public int? ActualClockSource
        {
            get { return actualClockSource; }
            set { actualClockSource = value; }
        }

        public int? ActualClockInput
        {
            get { return actualClockInput; }
            set { actualClockInput = value; }
        }

        public uint? ActualClockSubInput
        {
            get { return actualClockSubInput; }
            set { actualClockSubInput = value; }
        }

        public double? ActualSampleRate
        {
            get { return actualSampleRate; }
            set { actualSampleRate = value; }
        }
    }
}
