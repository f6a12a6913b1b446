using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.Blacklight;

namespace AudioEngine
{
    /// <summary>
    /// Wrapper for SampleRateStatus that allows setting SampleRate.
    /// </summary>
    class SettableSampleRateStatus : SampleRateStatus
    {
        /// <summary>
        /// Exists so that code in this assembly can build a SampleRateStatus and set its rate after
        /// construction.
        /// </summary>
        public SettableSampleRateStatus()
            : base()
        {
        }

        internal void SetSampleRate(SampleRate sampleRate)
        {
            this.SampleRate = sampleRate;
        }
    }
}
