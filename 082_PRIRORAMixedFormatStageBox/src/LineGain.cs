/*
 * Line gain limits of -28 to 6 dB, starting at 0 dB. The extension method passes the maximum, the
 * minimum and the shift, as doubles, to DecibelRange.Configure.
 */
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.MixedFormatStageBox
{
	public static class LineGain
	{
		public const float MinimumDecibels = -28.0f;
		public const float MaximumDecibels = 6.0f;
		public const float InitialValueDecibels = 0.0f;

		public static void ConfigureLineGainRange (this DecibelRange decibelRange, bool autopad, float shift)
		{
			decibelRange.Configure ((double) MaximumDecibels, (double) MinimumDecibels, (double) shift);
		}
	}
}
