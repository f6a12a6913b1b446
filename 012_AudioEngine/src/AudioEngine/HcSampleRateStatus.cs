/*
 * Gives HcDeviceStatus an internal way to set the inherited sample rate in place.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    internal class HcSampleRateStatus : SampleRateStatus
    {
        public HcSampleRateStatus()
        {
        }

        internal void SetSampleRate(SampleRate sampleRate)
        {
            SampleRate = sampleRate;
        }
    }
}
