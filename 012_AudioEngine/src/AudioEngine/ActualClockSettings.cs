/*
 * Holds the clock state last reported for one redundancy rank. The rank is fixed at construction,
 * and each clock value stays null until a caller sets it.
 */
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine
{
    class ActualClockSettings
    {
        private readonly RedundancyRank redundancyRank;

        public ActualClockSettings(RedundancyRank redundancyRank)
        {
            this.redundancyRank = redundancyRank;
        }

        public RedundancyRank RedundancyRank => redundancyRank;
        public int? ActualClockSource { get; set; }
        public int? ActualClockInput { get; set; }
        public uint? ActualClockSubInput { get; set; }
        public double? ActualSampleRate { get; set; }
    }
}
