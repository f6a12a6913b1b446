/*
 * Reports a progress value from meter entries. Refresh keeps the largest reading and never goes
 * below initProgressValue, which also stands in for NaN or non-positive readings. For example,
 * with init 0 and readings 0.3, NaN and 0.7, Progress is 0.7, and with no entries or a null
 * MeterInfo it is the init value.
 */
using System;
using System.Linq;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums.Displays;

namespace PRIRORA.MeterSlotsLib
{
	public class MeteredProgressLevel
	{
		readonly double initProgressValue;
		double progress;
		MeterDisplayType displayType;
		SingleMeterBarInfo meterInfo;

		public MeteredProgressLevel(double initProgressValue)
		{
			this.initProgressValue = initProgressValue;
			Reset();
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

		/// <summary>
		/// Gets the current progress from zero to one.
		/// </summary>
		public double Progress
		{
			get { return progress; }
		}

		public void Refresh()
		{
			double max = initProgressValue;

			if (meterInfo != null)
			{
				foreach (var meterEntry in meterInfo.MeterEntries)
				{
					double meterReading = MeterSlots.GetRawMeterValue(meterEntry);
					if (Double.IsNaN(meterReading) || (meterReading <= 0.0))
						meterReading = initProgressValue;

					max = Math.Max(max, meterReading);
				} 
			}

			progress = max;
		}

		public void Reset()
		{
			// Reset gives the same value that Refresh gives with no entries.
			this.progress = initProgressValue;
		}
	}
}
