/*
 * Drives the tile meter with the lowest dB value among the meter entries by passing Min to the
 * shared instantaneous gain logic.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.USBTiles.Utils;

namespace PRIRORA.USBTiles
{
	public class AutoMixMeterAssignerControl : InstantaneousGainMeterAssignerControl
	{
		public AutoMixMeterAssignerControl(string name, AssignerRegularity regularity, int regular, int index, MeterInfo meterInfo, TileMeterDriver meterDriver) : base(name, regularity, regular, index, meterInfo, meterDriver, CombineAs.Min)
		{
		}
	}
}
