/*
 * Sets the shared instantaneous-gain meter to combine with Max, so the highest dB level among a
 * bar's usable meter entries is sent.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement.AssignerControls
{
	public class AutoMixGateMeterAssignerControl : InstantaneousGainMeterAssignerControl
	{
		public AutoMixGateMeterAssignerControl(string name, AssignerRegularity regularity, int regular, int index, IHasMeterRangeInfo meterRangeInfo, TileMeterDriver meterDriver)
			: base(name, regularity, regular, index, meterRangeInfo, meterDriver, CombineAs.Max)
		{
		}
	}
}
