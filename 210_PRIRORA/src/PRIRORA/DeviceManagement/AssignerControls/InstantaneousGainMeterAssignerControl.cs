using System;
using PRIRORA.DisplayUtils.Meters;
using PRIRORA.AssignerLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement.AssignerControls
{
	/// <summary>
	/// This control is for meters where instantaneous gain data is being sent, not signal level.
	/// The signal level is displayed by adjusting the dB range that the assigned MeterDisplay shows.
	/// MeterDisplays that can be driven by this control are GateStatusMeterDisplay, CompMeterDisplay and
	/// AutoMixMeterDisplay
	/// </summary>
	public abstract class InstantaneousGainMeterAssignerControl : MeterAssignerControl
	{
		/// <summary>
		/// Sets how several entries on one meter are merged into a single gain value.
		/// </summary>
		public enum CombineAs
		{
			Max,
			Min
		}

		/// <summary>
		/// Used for a zero linear gain, where the logarithm would be negative infinity.
		/// </summary>
		private const double SilenceLevel = -1000.0;

		private readonly CombineAs combineAs;

		protected InstantaneousGainMeterAssignerControl(string name, NetworkTypes.AssignerRegularity regularity, int regular, int index, IHasMeterRangeInfo meterRangeInfo, TileMeterDriver meterDriver, CombineAs combineAs)
			: base(name, regularity, regular, index, meterDriver)
		{
			this.combineAs = combineAs;
		}

		private TileMeterDriver MeterDriver => m_meterDrivers[0];

		/// <summary>
		/// Sends one combined gain per update, taken straight from the data with no smoothing.
		/// </summary>
		public override void UpdateLevel()
		{
			if (!ManualMeterDisplayMode)
			{
				var meterBarInfo = m_meterBarInfos[0];
				// An empty entry list blanks the meter because there would be nothing to combine.
				if ((meterBarInfo == null) || (meterBarInfo.MeterEntries == null) || (meterBarInfo.MeterEntries.Count == 0) || (m_outputValidity != OutputValidity.OutputValid))
				{
					MeterDriver.TurnOff();
					return;
				}

				double? thisLevel = null;

				foreach (var entry in meterBarInfo.MeterEntries)
				{
					double meterValue = MeterSlots.GetRawMeterValue(entry);
					double? entryLevel = null;
					if (!Double.IsNaN(meterValue))
					{
						if (!ValuesAlreadydB)
						{
							// Negative linear values are skipped. A value of exactly zero reads as
							// silence.
							if (meterValue >= 0.0)
							{
								entryLevel = meterValue > 0.0 ? 20.0 * Math.Log10(meterValue) : SilenceLevel;
							}
						}
						else
						{
							entryLevel = meterValue;
						}
					}

					if (entryLevel != null)
					{
						if (thisLevel == null)
						{
							thisLevel = entryLevel;
						}
						else
						{
							thisLevel = combineAs == CombineAs.Max ? Math.Max(thisLevel.Value, entryLevel.Value) : Math.Min(thisLevel.Value, entryLevel.Value);
						}
					}
				}

				// Every entry was NaN or invalid, so the meter is blanked rather than showing a
				// guessed value.
				if (thisLevel == null)
				{
					MeterDriver.TurnOff();
					return;
				}

				MeterDriver.SendLevel(thisLevel.Value);
			}
		}
	}
}
