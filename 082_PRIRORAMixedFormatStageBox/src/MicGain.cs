/*
 * Mic gain limits of 2 to 46 dB, starting at 35 dB, plus a -30 dB pad. The extension passes the
 * maximum, the minimum and the shift, as doubles, to Configure.
 */
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.MixedFormatStageBox
{
	public static class MicGain
	{
		public const float MinimumDecibels = 2.0f;
		public const float MaximumDecibels = 46.0f;
		public const float InitialValueDecibels = 35.0f;
		public const float PadAmountDecibels = -30.0f;

		public static void ConfigureMicGainRange (this DecibelRange decibelRange, bool autopad, float shift)
		{
			decibelRange.Configure ((double) MaximumDecibels, (double) MinimumDecibels, (double) shift);
		}
	}
}
