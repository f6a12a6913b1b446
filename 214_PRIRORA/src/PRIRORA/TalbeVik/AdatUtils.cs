/*
 * Maps a sample rate to its ADAT channel count: 8 up to 48 kHz, 4 up to 96 kHz, 2 up to 192 kHz,
 * and 0 for no rate, for rates of 1 or less and for rates above 192 kHz.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik
{
    public static class AdatUtils
    {
        /// <summary>
        /// No sample rate gives 0 channels rather than converting it to a number.
        /// </summary>
        public static int NumAdatChannels(this SampleRate sampleRate)
        {
            return sampleRate == SampleRate.NoSampleRate ? 0 : NumAdatChannels(sampleRate.Rate());
        }
        
        /// <summary>
        /// Each bound is inclusive, so 48000 gives 8 while 48001 gives 4.
        /// </summary>
        public static int NumAdatChannels(double intSampleRate)
        {
            if (intSampleRate <= 1)
                return 0;
            if (intSampleRate <= 48000)
                return 8;
            if (intSampleRate <= 96000)
                return 4;
            if (intSampleRate <= 192000)
                return 2;
            return 0;
        }
    }
}
