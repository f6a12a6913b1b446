/*
 * Maps a gate meter reading that arrives as a discrete code from 1 to 4 onto three LED
 * intensities. Refresh takes the largest reading over all meter entries and turns it into a
 * threshold state. The LED properties read only that state, so they change only after Refresh or
 * Reset.
 */
using System;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.Enums.Displays;

namespace PRIRORA.MeterSlotsLib
{
	public class MeteredCSeriesGateTrafficLightLevel
		: IMeteredGateTrafficLightLevel
	{
		// Meter values that map to the threshold states
		const double thresholdState1 = 1;
		const double thresholdState2 = 2;
		const double thresholdState3 = 3;
		const double thresholdState4 = 4;

		enum ThresholdState
		{
			Off = 0,
			State1,
			State2,
			State3,
			State4,
		}

		SingleMeterBarInfo meterInfo;
		ThresholdState thresholdState;

		public MeteredCSeriesGateTrafficLightLevel()
		{
			thresholdState = ThresholdState.Off;
		}

		public SingleMeterBarInfo MeterInfo
		{
			get => meterInfo;
			set => meterInfo = value;
		}

		/// <summary>
		/// Digidesign only
		/// </summary>
		public bool MeterOffViaDsp => false;

		/// <summary>
		/// State1 lights closed, State2 lights transition, State3 lights closed and transition,
		/// State4 lights open, and Off lights none.
		/// </summary>
		public double ClosedLedIntensity => (thresholdState == ThresholdState.State1) || (thresholdState == ThresholdState.State3) ? 1.0 : 0.0;
		public double TransitionLedIntensity => (thresholdState == ThresholdState.State3) || (thresholdState == ThresholdState.State2) ? 1.0 : 0.0;
		public double OpenLedIntensity => (thresholdState == ThresholdState.State4) ? 1.0 : 0.0;

		public void Refresh()
		{
			double val = Double.NaN;
			if (meterInfo != null)
			{
				foreach (var meterEntry in meterInfo.MeterEntries)
				{
					var meterValue = MeterSlots.GetRawMeterValue(meterEntry);
					// CompareTo ranks NaN below every number, so starting from NaN this keeps the
					// largest reading, skips NaN entries, and leaves NaN when there are no
					// entries.
					if (val.CompareTo(meterValue) < 0)
						val = meterValue;
				}
			}

			// Matching is exact, so a reading such as 2.5 or 0 gives Off.
			if (Double.IsNaN(val))
				thresholdState = ThresholdState.Off;
			else
				thresholdState = val.Equals(thresholdState1) ? ThresholdState.State1
					: val.Equals(thresholdState2) ? ThresholdState.State2
					: val.Equals(thresholdState3) ? ThresholdState.State3
					: val.Equals(thresholdState4) ? ThresholdState.State4
					: ThresholdState.Off;
		}

		public void Reset()
		{
			thresholdState = ThresholdState.Off;
		}
	}
}
