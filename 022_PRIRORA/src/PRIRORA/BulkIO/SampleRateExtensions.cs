/*
 * Maps a sample rate to the number of MADI channels it allows and to whether daisy chaining is
 * allowed.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.BulkIO
{
    // Convenience extensions on sample rates for MADI connections.
    public static class SampleRateExtensions
    {
        public static ushort MadiConnectionChannelCount(this SampleRate sampleRate)
        {
            switch(sampleRate)
            {
                case SampleRate.Rate48000: { return 64; }
                case SampleRate.Rate96000: { return 32; }
                // Rates other than 48 kHz and 96 kHz yield 0 channels.
                default: { return 0; }
            }
        }

        public static bool AllowsDaisyChaining(this SampleRate sampleRate)
        {
            switch (sampleRate)
            {
                // Daisy chaining is allowed only at 48 kHz.
                case SampleRate.Rate48000: { return true; }
                default: { return false; }
            }
        }
    }
}
