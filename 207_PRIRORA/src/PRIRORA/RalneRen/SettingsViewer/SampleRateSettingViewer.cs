/*
 * Sample-rate viewer defaulting to SampleRate_48000; GetRate converts the enum through
 * SampleRateHelper.Rate, and GetPeriod is its reciprocal.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.SettingsViewer
{
	public class SampleRateSettingViewer : EnumSettingViewer<SampleRate>
	{
		public SampleRateSettingViewer(NetworkFunctionId assignerFunctionId)
            : base(assignerFunctionId, new EnumValueEventArgs<SampleRate>(SampleRate.SampleRate_48000))
		{
		}

		public double GetRate()
		{
			return SampleRateHelper.Rate(GetValue());
		}
		public double GetPeriod()
		{
			// For example, a rate of 48000 gives about 2.083e-5; a rate of 0 gives positive
			// infinity under double division.
			return 1.0 / GetRate();
		}
	}
}
