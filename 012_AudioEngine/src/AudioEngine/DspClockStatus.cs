/*
 * Records the clock state reported for one DSP at a given redundancy rank. The rank is fixed when
 * the object is built, while the source, input, sub-input and sample rate are nullable and stay
 * null until assigned, so null means nothing has been reported rather than zero.
 */
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine
{
    internal class DspClockStatus
    {
        private readonly RedundancyRank redundancyRank;

        private int? actualClockSource;

        private int? actualClockInput;

        /// <summary>
        /// Unsigned, unlike the signed source and input values.
        /// </summary>
        private uint? actualClockSubInput;

        private double? actualSampleRate;

        public DspClockStatus(RedundancyRank redundancyRank)
        {
            this.redundancyRank = redundancyRank;
        }

        public RedundancyRank RedundancyRank
        {
            get { return redundancyRank; }
        }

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
