/*
 * Computes a compressor level in decibels from metered gain readings. Refresh takes the lowest
 * level over all entries, and MeterFillProportion maps it to a fill through MeterTableScale for
 * the chosen display type.
 */
using System;
using System.Linq;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums.Displays;

namespace PRIRORA.MeterSlotsLib
{
	public class MeteredCompressorLevel
	{
		readonly double initValueDecibels;
		double decibelLevel;
		MeterDisplayType displayType;
		SingleMeterBarInfo meterInfo;

		public MeteredCompressorLevel(double initValueDecibels, MeterDisplayType displayType)
		{
			this.initValueDecibels = initValueDecibels;
			this.DisplayType = displayType;
            Reset();
		}

		/// <summary>
		/// Gets the current compressor level in decibels.
		/// </summary>
		public double DecibelLevel
		{
			get { return decibelLevel; }
			private set { decibelLevel = value; }
		}

		public MeterDisplayType DisplayType
		{
			get { return displayType; }
			set { displayType = value; }
		}

		public SingleMeterBarInfo MeterInfo
		{
			get { return meterInfo; }
			set { meterInfo = value; }
		}

		public double MeterFillProportion
		{
			get { return MeterTableScale.GetMeterFill(this.DecibelLevel, this.DisplayType, null); }
		}

		public void Refresh()
		{
			// Starting at initValueDecibels caps the result there; for example, with init 0 and
			// readings 0.5 and 1.0, the levels are about -6.02 and 0 dB, so the result is -6.02.
			double min = initValueDecibels;
			if (meterInfo != null)
			{
				foreach (var meterEntry in meterInfo.MeterEntries)
				{
					double meterReading = MeterSlots.GetRawMeterValue(meterEntry);
                    double dbValue;
                    // NaN or non-positive readings have no logarithm, so they become
                    // initValueDecibels and cannot lower the minimum.
                    if (Double.IsNaN(meterReading) || (meterReading <= 0.0))
                        dbValue = this.initValueDecibels;
                    else
                        dbValue = 20.0 * Math.Log10(meterReading);
					min = Math.Min(min, dbValue);
				}
			}

			DecibelLevel = min;
		}

		public void Reset()
		{
			this.DecibelLevel = initValueDecibels;
		}
	}
}
