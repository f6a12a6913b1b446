/*
 * Reuses the instantaneous-gain meter with Max combining, so of all usable entries on the bar only
 * the highest dB level reaches the driver.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement.AssignerControls
{
	public class GateStatusMeterAssignerControl : InstantaneousGainMeterAssignerControl
	{
		public GateStatusMeterAssignerControl(string name, AssignerRegularity regularity, int regular, int index, IHasMeterRangeInfo meterRangeInfo, TileMeterDriver meterDriver)
			: base(name, regularity, regular, index, meterRangeInfo, meterDriver, CombineAs.Max)
		{
		}
	}
}
