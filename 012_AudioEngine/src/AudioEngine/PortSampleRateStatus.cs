/*
 * Lets this assembly set the sample rate of the inherited SampleRateStatus through an internal
 * method.
 */
using PRIRORA.IODevice;

using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    class PortSampleRateStatus : SampleRateStatus
    {
        public PortSampleRateStatus()
        {
            
        }

        internal void SetSampleRate(SampleRate sampleRate)
        {
            SampleRate = sampleRate;
        }
    }
}
