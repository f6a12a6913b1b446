using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.MeterSlotsLib;
using PRIRORA.USBTiles.Utils;

namespace PRIRORA.USBTiles
{
	/// <summary>
	/// Shows a gain level combined from all entries as max or min; any undefined entry turns the
	/// meter off.
	/// </summary>
	public abstract class InstantaneousGainMeterAssignerControl : MeterAssignerControl
	{
		private const double LowestDispayableUpperLimit = -1000.0;

		public enum CombineAs
		{
			/// <summary>
			/// pick the max
			/// </summary>
			Max,

			/// <summary>
			/// pick the min
			/// </summary>
			Min,
		}

		private readonly CombineAs m_combineAs;		

		protected InstantaneousGainMeterAssignerControl(string name, AssignerRegularity regularity, int regular, int index, MeterInfo meterInfo, TileMeterDriver meterDriver, CombineAs combineAs) : base(name, regularity, regular, index, meterInfo, meterDriver)
		{
			m_combineAs = combineAs;
		}

		public override void UpdateLevel()
		{
			// Unlike the signal meter, an empty entry list also turns the meter off, so the loop
			// always sees at least one entry.
			if (MeterBar == null || MeterBar.MeterEntries == null || MeterBar.MeterEntries.Count == 0 || m_outputValidity != OutputValidity.Normal)
			{
				MeterDriver.TurnOff();
				return;
			}

			// assume undefined until we see definition
			double? gradualLevel = null;

			foreach (var meterEntry in MeterBar.MeterEntries)
			{
				var rawLevel = MeterSlots.GetRawMeterValue(meterEntry);

				// test for undefined, this monitor does not show undefined
				if (double.IsNaN(rawLevel) || rawLevel < 0)
				{
					// One undefined entry makes the whole result undefined, even after others were
					// read.
					gradualLevel = null;
					break;
				}

				// convert to dB
				// IE rawLevel == 0 --> -INF
				var gradualValue = rawLevel > 0 ? 20.0 * Math.Log10(rawLevel) : LowestDispayableUpperLimit;

				if (gradualLevel == null)
				{
					// this is the value
					gradualLevel = gradualValue;
				}
				else
				{
					if (m_combineAs == CombineAs.Max)
					{
						// we want the meter entry with the max value
						gradualLevel = Math.Max(gradualLevel.Value, gradualValue);
					}
					else // == CombineAs.Min
					{
						// we want the meter entry with the min value
						gradualLevel = Math.Min(gradualLevel.Value, gradualValue);
					}
				}
			}

			if (gradualLevel == null)
			{
				MeterDriver.TurnOff();
				return;
			}

			MeterDriver.SendLevel(gradualLevel.Value);
		}
	}
}
