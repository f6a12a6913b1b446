/*
 * Records the clock state for one redundancy rank: clock source, input, sub-input and sample rate.
 * Each clock value is nullable, so a value that was never assigned reads as null rather than as a
 * default such as zero.
 */
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine
{
    internal class ActualClockData
    {
        #region Private Fields

        /// <summary>
        /// Set once in the constructor and exposed read-only, so the rank an instance belongs to
        /// cannot change after creation.
        /// </summary>
        private readonly RedundancyRank redundancyRank;
        /// <summary>
        /// The four clock fields start as null and change only through their setters; assigning
        /// null clears a value again.
        /// </summary>
        private int? actualClockSource;
        private int? actualClockInput;
        private uint? actualClockSubInput;
        private double? actualSampleRate;

        #endregion

        #region Constructors

        public ActualClockData(RedundancyRank redundancyRank)
        {
            this.redundancyRank = redundancyRank;
        }

        #endregion

        #region Properties

        public RedundancyRank RedundancyRank
        {
            get
            {
                return redundancyRank;
            }
        }

        public int? ActualClockSource
        {
            get
            {
                return actualClockSource;
            }
            set
            {
                actualClockSource = value;
            }
        }

        public int? ActualClockInput
        {
            get
            {
                return actualClockInput;
            }
            set
            {
                actualClockInput = value;
            }
        }

        public uint? ActualClockSubInput
        {
            get
            {
                return actualClockSubInput;
            }
            set
            {
                actualClockSubInput = value;
            }
        }

        public double? ActualSampleRate
        {
            get
            {
                return actualSampleRate;
            }
            set
            {
                actualSampleRate = value;
            }
        }

        #endregion
    }
}
