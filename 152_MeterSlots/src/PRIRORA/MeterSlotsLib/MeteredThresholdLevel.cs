/*
 * Compares the loudest meter reading with a threshold given in decibels. The threshold is kept
 * both in dB and as linear amplitude, and Refresh converts logarithmic readings to linear as well.
 * All four comparison properties therefore work in linear amplitude, on the value from the last
 * Refresh or Reset.
 */
using System;
using System.Linq;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.NetworkTypes;

namespace PRIRORA.MeterSlotsLib
{
	/// <summary>
	/// Provides state information on whether level is over or under a threshold.
	/// </summary>
	public class MeteredThresholdLevel
	{
		const double minimumLevel = 0.0;
		SingleMeterBarInfo meterInfo;
		double meterValue;
		double thresholdDb;
		double thresholdValue;

		public MeteredThresholdLevel(double thresholdDb)
		{
			this.thresholdDb = thresholdDb;
			// The conversion is 10^(dB/20); for example, -6 dB gives about 0.501.
			this.thresholdValue = ConvertToLinearAmplitude(thresholdDb);
		}

		public SingleMeterBarInfo MeterInfo
		{
			get { return meterInfo; }
			set { meterInfo = value; }
		}

		public double ThresholdDb
		{
			get { return thresholdDb; }
			set
			{
				if (!thresholdDb.Equals(value))
				{
					this.thresholdDb = value;
					thresholdValue = this.ConvertToLinearAmplitude(thresholdDb);
				}
			}
		}

		public bool LevelIsOverThreshold
		{
			get { return this.meterValue > thresholdValue; }
		}

		public bool LevelIsAtOrOverThreshold
		{
			get { return this.meterValue >= thresholdValue; }
		}

		public bool LevelIsUnderThreshold
		{
			get { return this.meterValue < thresholdValue; }
		}

		public bool LevelIsAtOrUnderThreshold
		{
			get { return this.meterValue <= thresholdValue; }
		}

		public void Refresh()
		{
			// Despite its name this holds linear amplitude. Starting at 0 keeps the result at
			// least 0, so with no entries or a null MeterInfo any positive threshold reads as
			// under.
			double meterDb = 0.0;
			if (meterInfo != null)
			{
				foreach (var meterEntry in meterInfo.MeterEntries)
				{
					double meterReading = MeterSlots.GetRawMeterValue(meterEntry);
					// NaN becomes negative infinity, which converts to 0 for logarithmic entries
					// and loses to the starting 0 for linear ones.
					if (Double.IsNaN(meterReading))
						meterReading = Double.NegativeInfinity;
					var signalFormat = MeterSlots.GetSignalFormat(meterEntry);
					if (signalFormat == SignalFormat.Linear)
					{
					}
					else if (signalFormat == SignalFormat.Logarithmic)
					{
						meterReading = this.ConvertToLinearAmplitude(meterReading);
					}
					else
					{
						// Other formats throw, ending Refresh with meterValue unchanged.
						throw new NotSupportedException("Unsupported meter signal format");
					}

					meterDb = Math.Max(meterDb, meterReading);
				}
			}

			this.meterValue = meterDb;
		}

		public void Reset()
		{
			this.meterValue = 0.0;
		}

		double ConvertToLinearAmplitude(double decibels)
		{
			return Math.Pow(10.0, 0.05 * decibels);
		}
	}
}
