/*
 * SampleRateStatus whose ReplacePage lets code in this assembly overwrite the inherited SampleRate
 * in place.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using System.Net.NetworkInformation;

namespace AudioEngine
{
    internal class XmlFileLayout : SampleRateStatus
    {
        internal void ReplacePage(SampleRate sampleRate)
        {
            SampleRate = sampleRate;
        }
    }
}
