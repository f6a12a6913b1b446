using System;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Extension methods for TfAnalyserFftLength.
    /// </summary>
    public static class TfAnalyserEx
    {
        /// <summary>
        /// Check whether the length of the IR FFT lies within the allowed range
        /// </summary>
        public static bool IsPermittedIrFftLength(this TfAnalyserFftLength fftLen)
        {
            // Relies on the enum values being ordered, so the range test is an ordinal comparison.
            return TfAnalyserFftLength.Fft1K <= fftLen && fftLen <= TfAnalyserFftLength.Fft256K;
        }

        /// <summary>
        /// Returns length of FFT in samples.
        /// </summary>
        public static int LengthInSamples(this TfAnalyserFftLength fftLen)
        {
            // The length doubles with each enum step: value 0 gives 128 samples and value 3 gives
            // 128*8 = 1024.
            return 128 * (int)Math.Pow(2, (int)fftLen);
        }
    }
}
