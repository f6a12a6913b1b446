using System;

namespace PRIRORA.NetworkTypes
{
	//
	// Whilst not strictly necessary, these extension methods might help improve code reability, they reduce
	// the number of replicated checks/calculations for IR lengths and the reason why they exist are obvious
	//
	public static class TfAnalyserEx
	{
		/// <summary>
		/// Relies on the enum values being in ascending order of length.
		/// </summary>
		public static bool IsPermittedIrFftLength(this TfAnalyserFftLength fftLen)
		{
			return TfAnalyserFftLength._1024 <= fftLen
				&& fftLen <= TfAnalyserFftLength._262144;
		}

		public static int LengthInSamples(this TfAnalyserFftLength fftLen)
		{
			// The enum value is the power-of-two step above 128 samples. For example, a value of 3
			// gives 128 × 8 = 1024.
			return 128 * (int)Math.Pow(2, (double)fftLen);
		}
	}
}
