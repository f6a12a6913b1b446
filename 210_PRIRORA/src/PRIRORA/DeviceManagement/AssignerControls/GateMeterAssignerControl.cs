/*
 * Reduces the first bar's gate meter entries to one dB level for the first tile meter driver, and
 * does nothing in manual display mode. Linear values are converted to dB, NaN, negative and
 * learn-marker entries are ignored, and the lowest usable level is sent; the driver is turned off
 * when none remains or output is invalid.
 */
using System;

namespace PRIRORA.DeviceManagement.AssignerControls
{
	/// <summary>
	/// Controls meter for GateMeter
	/// </summary>
	public class GateMeterAssignerControl : MeterAssignerControl
	{
		private const double SilenceLevel = -1000.0;

		public GateMeterAssignerControl(string name,  NetworkTypes.AssignerRegularity regularity, int regular, int index, IHasMeterRangeInfo meterRangeInfo, TileMeterDriver meterDriver)
			: base(name, regularity, regular, index, meterDriver)
		{
		}

		private TileMeterDriver MeterDriver => m_meterDrivers[0];

		public override void UpdateLevel()
		{
			if (!ManualMeterDisplayMode)
			{
				var meterBarInfo = m_meterBarInfos[0];
				if ((meterBarInfo == null) || (m_outputValidity != NetworkTypes.OutputValidity.OutputValid))
				{
					MeterDriver.TurnOff();
					return;
				}

				double? thisLevel = null;

				foreach (var entry in meterBarInfo.MeterEntries)
				{
					double meterValue = MeterSlotsLib.MeterSlots.GetRawMeterValue(entry);
					double? entryLevel = null;
					if (!Double.IsNaN(meterValue))
					{
						// NaN, means 'no signal'
						if (!ValuesAlreadydB)
						{
							// meterValue of 9 means 'Learn'
							if ((meterValue != 9) && (meterValue >= 0.0))
							{
								// Zero maps to SilenceLevel because Log10(0) is negative infinity;
								// 0.5 gives 20 × log10(0.5) ≈ -6.02 dB.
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
							// The lowest level wins: entries at -3 and -12 dB send -12.
							thisLevel = Math.Min(thisLevel.Value, entryLevel.Value);
						}
					}
				}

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
