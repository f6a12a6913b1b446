/*
 * Drives three gate LEDs from a linear meter reading. Refresh takes the largest reading and
 * converts it to decibels, and the intensity properties ramp linearly between fixed dB points. A
 * reading of exactly 9.0 is the off marker; it maps to initValueDecibels and sets MeterOffViaDsp.
 */
using System;
using System.Linq;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
	public class MeteredDrawmerGateTrafficLightLevel
		: IMeteredGateTrafficLightLevel
	{
		const double offMeterValue = 9.0;
		const double defaultInitValueDecibels = -80.0;

		SingleMeterBarInfo meterInfo;
		readonly double initValueDecibels;
		double meterValue;
		double decibels;
		bool usingGate;

		public MeteredDrawmerGateTrafficLightLevel()
			: this(defaultInitValueDecibels)
		{
		}

		public MeteredDrawmerGateTrafficLightLevel(double initValueDecibels)
		{
			this.initValueDecibels = initValueDecibels;
			Reset();
		}

		public SingleMeterBarInfo MeterInfo
		{
			get => meterInfo;
			set => meterInfo = value;
		}

		/// <summary>
		/// The LED points are built from the -80 dB default whatever initValueDecibels is: closed
		/// fades from 1 at -62.4 dB to 0 at -57.6 dB, transition rises from -65.6 to 0 dB, and open
		/// rises from -23.2 to -6.4 dB.
		/// </summary>
		static readonly double rangeDb = Math.Abs(defaultInitValueDecibels);

		static readonly double minClosedDb = defaultInitValueDecibels + rangeDb * 0.22;
		static readonly double maxClosedDb = defaultInitValueDecibels + rangeDb * 0.28;
		static readonly double minOpenDb = defaultInitValueDecibels + rangeDb * 1;
		static readonly double maxOpenDb = defaultInitValueDecibels + rangeDb * 0.18;
		static readonly double minTransitionDb = defaultInitValueDecibels + rangeDb * 0.92;
		static readonly double maxTransitionDb = defaultInitValueDecibels + rangeDb * 0.71;


        /// <summary>
        /// For example, at -60 dB closed gives 1 - 2.4/4.8 = 0.5 and open gives 0.
        /// </summary>
        public double ClosedLedIntensity => 1.0 - Math.Min((Math.Max(minClosedDb, decibels) - minClosedDb) / (maxClosedDb - minClosedDb), 1.0);
		public double TransitionLedIntensity => Math.Min((Math.Max(maxOpenDb, decibels) - maxOpenDb) / (minOpenDb - maxOpenDb), 1.0);
		public double OpenLedIntensity => Math.Min((Math.Max(maxTransitionDb, decibels) - maxTransitionDb) / (minTransitionDb - maxTransitionDb), 1.0);

		/// <summary>
		/// Digidesign only
		/// </summary>
		public bool MeterOffViaDsp => (meterValue == offMeterValue);

		public void Refresh()
		{
			double val = Double.NaN;
			if (meterInfo != null)
			{
				foreach (var meterEntry in meterInfo.MeterEntries)
				{
					var meterValue = MeterSlots.GetRawMeterValue(meterEntry);
					if (val.CompareTo(meterValue) < 0) // peak logic
						val = meterValue;
				}
			}
			// With no usable entries, 0 is used if usingGate is set, and the off marker otherwise.
			if (Double.IsNaN(val))
			{
				if (usingGate)
					val = 0;
				else
					val = offMeterValue;
			}
			meterValue = val;

			if (meterValue == offMeterValue)
				decibels = initValueDecibels;
			else
				decibels = 20.0 * Math.Log10(meterValue); // linear to logarithmic conversion
		}

		public void Reset()
		{
			decibels = initValueDecibels;
			meterValue = offMeterValue;
		}
	}
}
