/*
 * Decibel range attribute for mic gain. BuildRange returns a new DecibelRange from 2 to 46 dB,
 * using MicGain's limits, with an initial value of 35 dB.
 */
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.MixedFormatStageBox.Annotations
{
	public class MicGainRangeAttribute : DecibelRangeAttribute
	{
		public override DecibelRange BuildRange ()
		{
			var range = new DecibelRange ();
			range.LowerLimitDecibels = (double) MicGain.MinimumDecibels;
			range.UpperLimitDecibels = (double) MicGain.MaximumDecibels;
			return range;
		}

		public override float? InitialValue => MicGain.InitialValueDecibels;
	}
}
