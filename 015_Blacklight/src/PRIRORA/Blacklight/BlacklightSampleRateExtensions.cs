/*
 * In the Live family a Blacklight connection always has 256 channels. Otherwise it has 512 at 48
 * kHz, 256 at 96 kHz and 0 at any other rate.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.Blacklight
{
    public static class BlacklightSampleRateExtensions
    {
          public static ushort BlacklightConnectionChannelCount(this SampleRate sampleRate)
        {
            if (Options.Options.IsLiveFamily)
            {
                return 256;
            }

            switch (sampleRate)
            {
                case SampleRate.Rate48000: return 512;
                case SampleRate.Rate96000: return 256;
                default: return 0;
            }
        }
    }
}
