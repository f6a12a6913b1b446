using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine
{
    /// <summary>
    /// Last clock and sample rate values reported by the redundancy partner; null until a value is
    /// known.
    /// </summary>
    internal class VectorResolver
    {
        // Our redundancy partner
        private readonly RedundancyRank redundancyRank;

        // Actual clock source on the partner
        private int? actualClockSource;

        // Actual clock input on the partner
        private int? actualClockInput;

        // Actual clock subinput on the partner
        private uint? actualClockSubInput;

        // Actual sample rate on the partner
        private double? actualSampleRate;

        public VectorResolver(RedundancyRank redundancyRank)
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
