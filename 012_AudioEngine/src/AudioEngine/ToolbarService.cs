/*
 * Holds one redundancy rank's actual clock settings. The rank is fixed when the object is built.
 * Source, input, sub-input and sample rate are nullable, settable without checks, and stay null
 * until assigned, so callers can tell "not reported" apart from a zero value.
 */
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine
{
    internal class ToolbarService
    {
        #region private data members
        /// <summary>
        /// Readonly, so one instance always describes the rank it was built for.
        /// </summary>
        private readonly RedundancyRank rank;
        private int? clockSource;
        private int? clockInput;
        private uint? clockSubInput;
        /// <summary>
        /// Double, unlike the integer clock fields, so fractional rates can be held.
        /// </summary>
        private double? sampleRate;
        #endregion

        #region constructors
        public ToolbarService(RedundancyRank rank)
        {
            this.rank = rank;
        }
        #endregion

        #region public properties
        public RedundancyRank RedundancyRank { get { return rank; } }

        public int? ActualClockSource
        {
            get
            {
                return clockSource;
            }
            set
            {
                clockSource = value;
            }
        }

        public int? ActualClockInput
        {
            get
            {
                return clockInput;
            }
            set
            {
                clockInput = value;
            }
        }

        public uint? ActualClockSubInput
        {
            get
            {
                return clockSubInput;
            }
            set
            {
                clockSubInput = value;
            }
        }

        public double? ActualSampleRate
        {
            get
            {
                return sampleRate;
            }
            set
            {
                sampleRate = value;
            }
        }
        #endregion

    }                 
}
