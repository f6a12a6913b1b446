using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils.Meters;
using PRIRORA.UtilsLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.USBTiles.Utils;

namespace PRIRORA.USBTiles
{
	public class SignalMeterAssignerControl : MeterAssignerControl
	{
		private double m_lastBargraphLevel;
		private long m_lastSample;

		private const MeterDisplayType BallisticsDisplayType = MeterDisplayType.PPMdBuIECI;

		private readonly double m_meterMinLevel;
		private readonly double m_meterMaxLevel;
		private readonly double m_meterInitialLevel;

		public SignalMeterAssignerControl(String name, AssignerRegularity regularity, int regular, int index, MeterInfo meterInfo, TileMeterDriver meterDriver) : base(name, regularity, regular, index, meterInfo, meterDriver)
		{
			// Limits are kept as linear amplitudes so raw levels compare directly; for example -60
			// dB gives 10^-3 = 0.001.
			m_meterMinLevel = Math.Pow(10d, 0.05 * meterInfo.MinMeterdB); // we are just taking the power because m_MeterMinLevel is used to determine if a level is at the minimum.  Storing it as a float
			m_meterMaxLevel = Math.Pow(10d, 0.05 * meterInfo.MaxMeterdB); // means we are much more likely to potentially get falty results when comparing it to later float values
			m_meterInitialLevel = meterInfo.InitialMeterdB;

			m_lastBargraphLevel = m_meterInitialLevel;
		}

		public override void Prepare(PrepareEventArgs e)
		{
			base.Prepare(e);
			// A new prepare restarts the ballistics from the initial level rather than the
			// previous source's bar.
			m_lastBargraphLevel = m_meterInitialLevel;
		}


		/// <summary>
		///  Turns a DAW meter step count into a level in dB
		/// </summary>
		private double DawStepToDb(int b)
		{
			switch (b)
			{
				case 0:
					return Double.NegativeInfinity;
				case 1:
					return -60.0;
				case 2:
					return -50.0;
				case 3:
					return -40.0;
				case 4:
					return -30.0;
				case 5:
					return -20.0;
				case 6:
					return -14.0;
				case 7:
					return -10.0;
				case 8:
					return -8.0;
				case 9:
					return -6.0;
				case 10:
					return -4.0;
				case 11:
					return -2.0;
				case 12:
					return 0.0;
				default:
					return 0.0;
			}
		}


		public override void UpdateLevel()
		{
			// Off unless there is a bar and its output is Normal.
			if (MeterBar == null || m_outputValidity != OutputValidity.Normal)
			{
				MeterDriver.TurnOff();
				return;
			}

			// default the calculated level to that calculated when meter detached
			var levelCalculated = m_meterInitialLevel;
			// Peak level accumulated alongside the bar level, starting from the same initial
			// value.
			var gUndefinedLevel = m_meterInitialLevel;

			var meters = MeterBar.MeterEntries;
			var overload = false;
			foreach (var meterEntry in meters)
			{
				var rawLevelAndRawPeak = MeterSlots.GetRawAndPeakMeterValue(meterEntry);
				var rawLevel = rawLevelAndRawPeak[0];
				double intermediateValue;

				// test for legal meter value
				if (double.IsNaN(rawLevel) || rawLevel <= 0.0)
				{
					intermediateValue = m_meterInitialLevel;
				}
				else if (meterEntry.IsDawMeter())
				{
					int steps = Convert.ToInt32(rawLevel);
					intermediateValue = DawStepToDb(steps);
				}
				else
				{
					double actualLevel = rawLevel; // start out at the raw value

					// limit down to the minimum level so the conversion does not produce tiny negative numbers
					if (actualLevel < m_meterMinLevel)
					{
						// Slightly below the minimum so the meter reads under its floor, e.g.
						// 0.001 minus 1e-9 gives just under -60 dB.
						actualLevel = m_meterMinLevel - 1.0E-9;
					}
					// limit up to the maximum level
					else if (actualLevel > m_meterMaxLevel)
					{
						actualLevel = m_meterMaxLevel;
					}

					// Amplitude to dB: 0.5 gives 20*log10(0.5), about -6.02 dB.
					intermediateValue = 20.0 * Math.Log10(actualLevel);
				}

				var rawPeak = rawLevelAndRawPeak[1];

				double gradualValue;
				if (double.IsNaN(rawPeak) || rawPeak <= 0.0)
				{
					gradualValue = m_meterInitialLevel;
				}
				else if (meterEntry.IsDawMeter())
				{
					int steps = Convert.ToInt32(rawPeak);
					gradualValue = DawStepToDb(steps);
				}
				else
				{
					gradualValue = 20.0 * Math.Log10(rawPeak);
				}

				// overload is true if any of the incoming overload is true
				if (m_meterOverloadDisplayMode == MeterOverloadDisplayMode.OrangeDot && !overload)
				{
					overload = MeterSlots.GetMeterOverload(meterEntry);
				}

				// With several entries the loudest one wins for both level and peak.
				levelCalculated = Math.Max(levelCalculated, intermediateValue);
				gUndefinedLevel = Math.Max(gUndefinedLevel, gradualValue);
			}

			if (BallisticsAlreadyDone)
			{
				// Level is already smoothed upstream, so it is shown as is.
				m_lastBargraphLevel = levelCalculated;
			}
			else
			{
				// Apply leaky bucket ballistics to meter inputs
				var timestamp = Stopwatch.GetTimestamp();
				// Seconds since the last update; the scaled delta is a rate in dB per second.
				var timeSinceLastSample = (timestamp - m_lastSample)/(double) Stopwatch.Frequency;
				m_lastSample = timestamp;

				var bargraphDirection = levelCalculated >= m_lastBargraphLevel;
				var delta = MeterTableScale.GetScaledDeltaDb(bargraphDirection, m_lastBargraphLevel, BallisticsDisplayType);
				delta *= timeSinceLastSample;
				if (bargraphDirection)
				{
					// Clamping stops the bar overshooting the target, e.g. a 2 dB step toward a
					// target 1 dB away moves only 1 dB.
					delta = Math.Min(delta, levelCalculated - m_lastBargraphLevel);
				}
				else
				{
					delta = Math.Max(delta, levelCalculated - m_lastBargraphLevel);
				}

				m_lastBargraphLevel += delta;
			}
			MeterDriver.SendLevel(m_lastBargraphLevel, gUndefinedLevel, overload);
		}
	}
}
