/*
 * Combines entries with Max in the shared instantaneous gain logic, so the tile meter shows the
 * highest entry's dB value, or turns off.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.USBTiles.Utils;

namespace PRIRORA.USBTiles
{
	public class GateStatusMeterAssignerControl : InstantaneousGainMeterAssignerControl
	{
		public GateStatusMeterAssignerControl(string name, AssignerRegularity regularity, int regular, int index,MeterInfo meterInfo, TileMeterDriver meterDriver) : base(name, regularity, regular, index, meterInfo, meterDriver, CombineAs.Max)
		{
		}
	}
}
