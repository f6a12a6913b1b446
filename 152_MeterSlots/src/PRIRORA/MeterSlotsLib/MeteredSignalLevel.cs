/*
 * Smooths a meter bar's signal level in decibels over time and reports a peak and an overload
 * flag. Refresh uses ProcessMeterInfo to collect the loudest signal and peak over all entries,
 * converting linear readings to dB with the signal limited to the current scale. It then moves the
 * shown signal toward that target by a rate from MeterTableScale, multiplied by the seconds since
 * the last successful refresh. The scale bounds are cached and rebuilt when SetMeterDisplayType is
 * called or when MeterTableScale reports a new scale sequence number.
 */
using System;
using System.Diagnostics;
using System.Linq;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.MeterSlotsLib
{
	/// <summary>
	/// Handles signal and peak level display for a meter bar.
	/// </summary>
	public class MeteredSignalLevel
	{
		readonly double initValueDecibels;

		// Meter scale change sequence number last seen
		int? seenScaleChangeSeqNo;

		bool scaleInitialized;
		MeterDisplayType meterDisplayType;
		double minScale;
		double maxScale;
		long elapsedTicks;

		SingleMeterBarInfo meterInfo;

		bool isOverload;
		double? scaleTweak_attackDeltaDb;
		double? scaleTweak_releaseDeltaDb;

		public MeteredSignalLevel(double initValueDecibels)
		{
			this.initValueDecibels = initValueDecibels;
			this.SignalLevelDecibels = this.initValueDecibels;
			this.PeakLevelDecibels = this.initValueDecibels;
		}

		static bool IsPositive(double val)  => !Double.IsNaN(val) && val > 0.0;

		/// <summary>
		/// Gets the current signal level in decibels.
		/// </summary>
		public double SignalLevelDecibels { get; private set; }

		/// <summary>
		/// Gets the current peak level in decibels.
		/// </summary>
		public double PeakLevelDecibels { get; private set; }

		public SingleMeterBarInfo MeterInfo
		{
			get { return meterInfo; }
			set { meterInfo = value; }
		}

		public double SignalMeterFillProportion
		{
			get { return MeterTableScale.GetMeterFill(this.SignalLevelDecibels, this.meterDisplayType, null); }
		}

		public double PeakMeterFillProportion
		{
			get { return MeterTableScale.GetMeterFill(this.PeakLevelDecibels, this.meterDisplayType, null); }
		}

		public bool IsOverloaded
		{
			get { return isOverload; }
			private set { isOverload = value; }
		}

		public double? AttackDeltaDb
		{
			get => scaleTweak_attackDeltaDb;
			set => this.scaleTweak_attackDeltaDb = value;
		}

		public double? ReleaseDeltaDb
		{
			get => scaleTweak_releaseDeltaDb;
			set => this.scaleTweak_releaseDeltaDb = value;
		}

		/// <summary>
		/// Setting scaleInitialized asks the next InitScale to rebuild the bounds, and InitScale
		/// clears it again, so the flag means a rebuild is pending.
		/// </summary>
		public void SetMeterDisplayType(MeterDisplayType type)
		{
			this.meterDisplayType = type;
			scaleInitialized = true;
			this.InitScale();
		}

		/// <summary>
		/// Init scale dependent variables
		/// </summary>
		void InitScale()
		{
			bool initScale = this.scaleInitialized;
			this.scaleInitialized = false;

			// The bounds are also rebuilt whenever the global scale sequence number has changed;
			// seenScaleChangeSeqNo starts null, so the first call always rebuilds.
			int scaleSeqNo = MeterTableScale.MeterScaleChangedSequenceNumber;
			if (this.seenScaleChangeSeqNo != scaleSeqNo)
			{
				this.seenScaleChangeSeqNo = scaleSeqNo;
				initScale = true; // Re-do init
			}

			if (initScale)
			{
				// Bounds are stored as linear amplitude, 10^(dB/20); for example, -60 dB gives
				// 0.001 and 0 dB gives 1.
				this.minScale = Math.Pow(10.0, 0.05 * MeterTableScale.MinScaleVal(this.meterDisplayType, null));
				this.maxScale = Math.Pow(10.0, 0.05 * MeterTableScale.MaxScaleVal(this.meterDisplayType, null));
			}
		}

		public void Refresh()
		{
			IsOverloaded = false;
			double maxSignal = this.initValueDecibels;
			double maxPeak = this.initValueDecibels;
			// Math.Max passes NaN through, so any NaN reading ends Refresh here. The levels and
			// elapsedTicks then stay as they were, and IsOverloaded keeps false or whatever
			// ProcessMeterInfo set.
			if (!this.ProcessMeterInfo(ref maxSignal, ref maxPeak) || Double.IsNaN(maxSignal) || Double.IsNaN(maxPeak))
				return;

			long currentTicks = Stopwatch.GetTimestamp();
			// elapsedTicks starts at 0, so the first successful refresh measures the whole time
			// since the Stopwatch origin, a large step that the clamp below limits.
			double elapsedSeconds = (currentTicks - elapsedTicks) / (double)Stopwatch.Frequency;
			this.elapsedTicks = currentTicks;

			bool isGoingUp = maxSignal >= this.SignalLevelDecibels;
			double bsDelta = MeterTableScale.GetScaledDeltaDb(isGoingUp, SignalLevelDecibels, meterDisplayType, null, AttackDeltaDb, ReleaseDeltaDb);
			bsDelta *= elapsedSeconds;
			// Do not overshoot the target level
			bsDelta = isGoingUp
				? Math.Min(bsDelta, maxSignal - this.SignalLevelDecibels)
				: Math.Max(bsDelta, maxSignal - this.SignalLevelDecibels);
			// The Min or Max above keeps the step from passing the target; for example, level -20,
			// target -10 and step 15 give -10.
			this.SignalLevelDecibels += bsDelta;

			// The peak is never shown below the smoothed signal.
			this.PeakLevelDecibels = Math.Max(maxPeak, this.SignalLevelDecibels);
		}

		public void Reset()
		{
			// Only the signal is reset; the peak and the overload flag keep their values until the
			// next Refresh.
			this.SignalLevelDecibels = this.initValueDecibels;
		}

		/// <summary>
		/// Processes MeterInfo for SignalLevelDecibels and PeakLevelDecibels.
		/// </summary>
		/// <returns>True if MeterInfo was valid and processing completed successfully.</returns>
		bool ProcessMeterInfo(ref double maxSignal, ref double maxPeak)
		{
			var cheapMeterInfo = this.MeterInfo;
			if (cheapMeterInfo == null)
				return false; // Keep old value
			#region For each
			foreach (var meterEntry in cheapMeterInfo.MeterEntries)
			{
				// Index 0 holds the signal and index 1 the peak.
				double[] _meterValues = MeterSlots.GetRawAndPeakMeterValue(meterEntry);
				double signalDb, peakDb;

				switch (MeterSlots.GetSignalFormat(meterEntry))
				{
					case SignalFormat.Linear:
						// Only the signal goes through RangeLimit with the scale bounds before the
						// log; the peak does not, so it may read above the scale maximum.
						signalDb = ConvertMeterValueFromLinearToLogarithmic(_meterValues[0]);
						peakDb = ConvertUnclampedMeterValueFromLinearToLogarithmic(_meterValues[1]);
						break;
					case SignalFormat.Logarithmic:
						signalDb = _meterValues[0];
						peakDb = _meterValues[1];
						break;
					default:
						// Any other format throws, which aborts the whole Refresh.
						throw new NotSupportedException("Unsupported meter signal format");
				}

				maxSignal = Math.Max(maxSignal, signalDb);
				maxPeak = Math.Max(maxPeak, peakDb);

				// If overload is already true, keep it, otherwise update
				if (!this.IsOverloaded)
					this.IsOverloaded = MeterSlots.GetMeterOverload(meterEntry);
			}
			#endregion For each

			return true;
		}

		double ConvertMeterValueFromLinearToLogarithmic(double value)
		{
			// InitScale runs on each conversion, so a scale change takes effect within the same
			// refresh.
			this.InitScale();
			if (!IsPositive(value))
				return initValueDecibels;
			return 20.0 * Math.Log10(RangeLimitHelper.RangeLimit(value, minScale, maxScale));
		}

		double ConvertUnclampedMeterValueFromLinearToLogarithmic(double value)
		{
			if (!IsPositive(value))
				return initValueDecibels;
			else
				return 20.0 * Math.Log10(value);
		}
	}
}
