using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.MeterSlotsLib;
using PRIRORA.USBTiles.Utils;

namespace PRIRORA.USBTiles
{
	// gate gain reduction meter: shows the maximum reduction (the minimum level) over all entries,
	// and turns the meter off if any entry is undefined
	public class GateMeterAssignerControl : MeterAssignerControl
	{
		/// <summary>
		/// Also the starting level, 0 dB meaning no reduction; Min can only lower it.
		/// </summary>
		private const double Undefined = 0;
		private const double LowestDispayableUpperLimit = -1000.0;

		public GateMeterAssignerControl(string name, AssignerRegularity regularity, int regular, int index, MeterInfo meterInfo, TileMeterDriver meterDriver) : base(name, regularity, regular, index, meterInfo, meterDriver)
		{
		}

		public override void UpdateLevel()
		{
			if (MeterBar == null || m_outputValidity != OutputValidity.Normal)
			{
				MeterDriver.TurnOff();
				return;
			}

			// start at 0 dB, no reduction
			var gradualLevel = Undefined;

			var undefined = false;
			foreach (var meterEntry in MeterBar.MeterEntries)
			{
				var rawLevel = MeterSlots.GetRawMeterValue(meterEntry);

				// A raw value of 9 is treated as undefined alongside NaN and negatives.
				if (double.IsNaN(rawLevel) || rawLevel == 9 || rawLevel < 0)
				{
					undefined = true;
				}
				else
				{
					// Zero maps to -1000 dB in place of minus infinity.
					var gradualValue = rawLevel > 0 ? 20.0 * Math.Log10(rawLevel) : LowestDispayableUpperLimit;
					// we want the meter entry with the min value
					gradualLevel = Math.Min(gradualLevel, gradualValue);
				}
			}

			// as always, undefined is off when you are talking about gain
			if (undefined)
			{
				MeterDriver.TurnOff();
				return;
			}

			MeterDriver.SendLevel(gradualLevel);
		}
	}
}
