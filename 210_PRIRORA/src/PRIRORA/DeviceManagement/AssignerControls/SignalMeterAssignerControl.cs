using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils.Meters;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.UtilsLib;

namespace PRIRORA.DeviceManagement.AssignerControls
{
	/// <summary>
	/// Controls level meters
	/// </summary>
	public class SignalMeterAssignerControl : MeterAssignerControl
	{
		/// <summary>
		/// Pushes a clamped bottom value just below the minimum, so it lands strictly under the
		/// visible range rather than exactly on its lowest mark.
		/// </summary>
		private const double DbEpsilon = 1e-9;
		private readonly MeterDisplayType meterType = MeterDisplayType.SignalSmall;
		private readonly LevelConverter[] converters;
		/// <summary>
		/// Only the Live family uses a specific ballistics scale; every other build passes null to
		/// the scale lookup.
		/// </summary>
		private static readonly MeterScale? meterScale = Options.Options.IsLiveFamily ? MeterScale.LiveSignalMinus42Sensitivity : (MeterScale?)null;

		public SignalMeterAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
			IHasMeterRangeInfo meterRangeInfo, TileMeterDriver meterDriver)
			: this(name, regularity, regular, index, new[] { meterRangeInfo },
			new[] { meterDriver })

		{
		}

		public SignalMeterAssignerControl(string name, AssignerRegularity regularity, int regular, int index, IReadOnlyList<IHasMeterRangeInfo> meterRangeInfos, IReadOnlyList<TileMeterDriver> meterDrivers, bool useLargestPossibleFormat = false)
			: base(name, regularity, regular, index, meterDrivers, useLargestPossibleFormat)
		{
			// Each meter leg needs exactly one range and one driver, matched by index, and there
			// must be at least one leg.
			PriroraAssert.Assert(meterRangeInfos.Count == meterDrivers.Count);
			PriroraAssert.Assert(meterRangeInfos.Count > 0);
			converters = new LevelConverter[meterRangeInfos.Count];
			for (int i = 0; i < meterRangeInfos.Count; i++)
			{
				converters[i] = new LevelConverter(meterRangeInfos[i].MinMeterdB, meterRangeInfos[i].MaxMeterdB, meterRangeInfos[i].InitialMeterdB);
			}

		}

		public override void Prepare(PrepareEventArgs e)
		{
			base.Prepare(e);

			foreach (var converter in converters)
			{
				// Resets every leg to its resting level so a re-prepared control does not resume
				// from a stale reading.
				converter.dBLevel = converter.InitialMeterdB;
			}
		}

		/// <summary>
		/// Maps a 0 to 12 segment count to dB: 0 is silence, 12 is 0 dB, and anything outside the
		/// range, negative included, also reads as 0 dB.
		/// </summary>
		public static double HuiSegmentsToDb(int nSegments)
		{
			switch (nSegments)
			{
				case 0: return double.NegativeInfinity;
				case 1: return -60;
				case 2: return -50;
				case 3: return -40;
				case 4: return -30;
				case 5: return -20;
				case 6: return -14;
				case 7: return -10;
				case 8: return -8;
				case 9: return -6;
				case 10: return -4;
				case 11: return -2;
				case 12: return 0;

				default: return 0;
			}
		}

		public override sealed void UpdateLevel()
		{
			// No action if we're manual control
			if (!ManualMeterDisplayMode)
			{
				for (var i = 0; i < NumTileMeterLegs; i++)
				{
					var meterDriver = m_meterDrivers[i];
					var converter = converters[i];

					// Null means second PPMM is not present
					var meterBarInfo = m_meterBarInfos[i];

					// A missing second meter bar or invalid output blanks only this leg; the other
					// legs still update.
					if (meterBarInfo == null || m_outputValidity != OutputValidity.OutputValid)
					{
						meterDriver.TurnOff();
						continue;
					}

					// Starting both values at the resting level means entries below it never pull
					// the displayed level or peak down.
					double thisLevel = converter.InitialMeterdB, maxLevel = converter.InitialMeterdB;
					var overload = false;

					foreach (var entry in meterBarInfo.MeterEntries)
					{
						var meterValues = MeterSlots.GetRawAndPeakMeterValue(entry);
						var meterValue = meterValues[0];
						double entryLevel;
						if (Double.IsNaN(meterValue))
						{
							entryLevel = converter.InitialMeterdB;
						}
						else if (entry.IsDawMeter())
						{
							// Meters of this kind report segment counts, not levels, so they go
							// through the segment table.
							entryLevel = HuiSegmentsToDb(Convert.ToInt32(meterValue));
						}
						else if (ValuesAlreadydB)
						{
							entryLevel = meterValue;
							// Clamp to bottom of range
							if (entryLevel < converter.MinMeterdB)
								entryLevel = converter.MinMeterdB - DbEpsilon;
							// Clamp only to top of visible range because this lets us display over-level signals
							else if (entryLevel > converter.MaxMeterdB)
								entryLevel = converter.MaxMeterdB;
						}
						else if (meterValue <= 0.0)
						{
							entryLevel = converter.InitialMeterdB;
						}
						else
						{
							// We've got a linear ratio
							var ratio = meterValue;
							// Clamp to minimum
							if (ratio < converter.MinSignalLevel)
								ratio = converter.MinSignalLevel - DbEpsilon;
							// Clamp only to top of visible range because this lets us display over-level signals
							else if (ratio > converter.MaxSignalLevel)
								ratio = converter.MaxSignalLevel;
							// Convert to dB
							entryLevel = 20.0 * Math.Log10(ratio);
						}

						// Peaks handled the same
						var peakValue = meterValues[1];
						double peakDb;
						if (Double.IsNaN(peakValue))
						{
							peakDb = converter.InitialMeterdB;
						}
						else if (entry.IsDawMeter())
						{
							peakDb = HuiSegmentsToDb(Convert.ToInt32(peakValue));
						}
						else if (ValuesAlreadydB)
						{
							peakDb = peakValue;
						}
						else if (peakValue <= 0)
						{
							peakDb = converter.InitialMeterdB;
						}
						else
						{
							// Peaks are not clamped to the meter range, unlike the level.
							peakDb = 20.0 * Math.Log10(peakValue);
						}

						// The overload flag is only set in pure overload mode; one overloaded
						// entry is enough to set it.
						if (m_meterOverloadDisplayMode == MeterOverloadDisplayMode.OverloadDisplay && !overload)
							overload = MeterSlots.GetMeterOverload(entry);
						thisLevel = Math.Max(thisLevel, entryLevel);
						maxLevel = Math.Max(maxLevel, peakDb);
					}

					// Have we already smoothed this data elsewhere ? 
					if (BallisticsAlreadyDone) // If so, then just use newValue as display value
						converter.dBLevel = thisLevel;
					else
					{
						// Calculate time to update values
						var ts = Stopwatch.GetTimestamp();
						// Seconds since the last update. On the first pass the previous tick count
						// is zero, so the delta is huge and the clamp below makes the meter jump
						// straight to the target.
						var delta = (ts - converter.PrevUpdateTicks) / (double)Stopwatch.Frequency;
						converter.PrevUpdateTicks = ts;

						var rising = (thisLevel >= converter.dBLevel); // Determine if signal is rising or falling
						double scaledDelta;
						// The rate depends on direction and current level, in dB per second, and
						// is scaled by the elapsed time next.
						scaledDelta = MeterTableScale.GetScaledDeltaDb(rising, converter.dBLevel, meterType, meterScale);

						// Scale the change with time
						scaledDelta = scaledDelta * delta;
						// Clamp the change so that the mercury tips can't overshoot the value being displayed.
						// The original intention was to guard against weird behaviour at higher frame rates, but
						// it also prevents a slow rendering framerate from letting overshoot happen.
						if (rising)
						{
							// For example, at -20 dB rising towards -18 with a 5 dB step, the step
							// is cut to 2 so the meter stops at -18.
							scaledDelta = Math.Min(scaledDelta, thisLevel - converter.dBLevel);
						}
						else
						{
							scaledDelta = Math.Max(scaledDelta, thisLevel - converter.dBLevel);
						}
						converter.dBLevel += scaledDelta;
					}

					meterDriver.SendLevel(converter.dBLevel, maxLevel, overload);
				}
			}
		}

		#region Nested type: LevelConverter

		private class LevelConverter
		{
			public LevelConverter(double minMeterdB, double maxMeterdB, double initialMeterdB)
			{
				this.MinMeterdB = minMeterdB;
				this.MaxMeterdB = maxMeterdB;
				// Linear ratio limits matching the dB range: -60 dB gives 0.001 and 0 dB gives
				// 1.0.
				this.MinSignalLevel = Math.Pow(10, 0.05 * this.MinMeterdB);
				this.MaxSignalLevel = Math.Pow(10, 0.05 * this.MaxMeterdB);
				this.InitialMeterdB = initialMeterdB;

				this.dBLevel = this.InitialMeterdB;
			}

			public long PrevUpdateTicks
			{
				get;
				set;
			}

			public double dBLevel
			{
				get;
				set;
			}

			public double MinSignalLevel
			{
				get;
			}

			public double MaxSignalLevel
			{
				get;
			}

			public double MinMeterdB
			{
				get;
			}

			public double MaxMeterdB
			{
				get;
			}

			public double InitialMeterdB
			{
				get;
			}
		}

		#endregion
	}
}
