/*
 * Opens the sample rate of a SampleRateStatus to changes from inside this assembly. HcDeviceStatus
 * updates it in place.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;


namespace AudioEngine
{
    internal class MutableSampleRateStatus : SampleRateStatus
    {
        internal void SetSampleRate(SampleRate sampleRate)
        {
            SampleRate = sampleRate;
        }
    }
}
