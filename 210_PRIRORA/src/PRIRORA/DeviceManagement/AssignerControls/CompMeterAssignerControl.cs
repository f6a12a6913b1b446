/*
 * Reuses the instantaneous-gain meter with Min combining, so of all usable entries on the bar only
 * the lowest dB level reaches the driver.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement.AssignerControls
{
	public class CompMeterAssignerControl : InstantaneousGainMeterAssignerControl
	{
		public CompMeterAssignerControl(string name, AssignerRegularity regularity, int regular, int index, IHasMeterRangeInfo meterRangeInfo, TileMeterDriver meterDriver)
			: base(name, regularity, regular, index, meterRangeInfo, meterDriver, CombineAs.Min)
		{
		}
	}
}
