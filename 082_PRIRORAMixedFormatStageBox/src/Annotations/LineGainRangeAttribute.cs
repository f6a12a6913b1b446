/*
 * Decibel range attribute for line gain. BuildRange returns a new DecibelRange from -28 to 6 dB,
 * using LineGain's limits, with an initial value of 0 dB.
 */
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.MixedFormatStageBox.Annotations
{
	public class LineGainRangeAttribute : DecibelRangeAttribute
	{
		public override DecibelRange BuildRange ()
		{
			var range = new DecibelRange ();
			range.LowerLimitDecibels = (double) LineGain.MinimumDecibels;
			range.UpperLimitDecibels = (double) LineGain.MaximumDecibels;
			return range;
		}

		public override float? InitialValue => LineGain.InitialValueDecibels;
	}
}
