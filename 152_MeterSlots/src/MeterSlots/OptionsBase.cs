/*
 * Holds a single meter value and, in the derived classes, the peak-hold and overload flags that
 * follow from it. Setting Value runs OnValueChanged, so each assignment, including Reset's NaN,
 * updates the hold state at once. OptionsBaseEx keeps both a held peak and an overload flag, while
 * OptionsBaseOtherChannel keeps only a held peak. Both measure hold times against Stopwatch
 * timestamps, with durations read from the shared emulator context. Options stands apart: it
 * converts linear readings to decibels and stores one level.
 */
using System;
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
	internal class OptionsBase
	{
		public const double NoValue = double.NaN;

		private double currentValue = double.NaN;

		public OptionsBase()
		{
		}

		/// <summary>
		/// A CloseDeployment of 11 is treated as an endless hold, and PeakHoldTicks then uses
		/// 2147483647 seconds instead of the setting.
		/// </summary>
		protected static bool IsPeakHoldInfinite => Singleton<EmulatorContextServerLayout>.Instance.CloseDeployment == 11;

		/// <summary>
		/// Seconds times Stopwatch.Frequency gives the hold in timestamp ticks, the unit of
		/// GetTimestamp differences; a setting of 3 at a 10 MHz frequency gives 30,000,000 ticks.
		/// </summary>
		protected static double PeakHoldTicks => Stopwatch.Frequency * (OptionsBase.IsPeakHoldInfinite ? 2147483647.0 : Singleton<EmulatorContextServerLayout>.Instance.CloseDeployment);

		protected static bool IsOverloadHoldInfinite => Singleton<EmulatorContextServerLayout>.Instance.AllocateAction == 61;

		protected static double OverloadHoldTicks => Stopwatch.Frequency * (OptionsBase.IsOverloadHoldInfinite ? 2147483647.0 : Singleton<EmulatorContextServerLayout>.Instance.AllocateAction);

		public double Value
		{
			get { return this.currentValue; }
			internal set
			{
				this.currentValue = value;
				this.OnValueChanged();
			}
		}

		public double PeakHoldVal
		{
			// Starts at the double default of 0.0, not NaN, so the first positive value exceeds
			// it.
			get;
			internal set;
		}

		public bool Overload
		{
			get;
			internal set;
		}

		protected virtual void OnValueChanged()
		{
		}

		public void Reset()
		{
			this.Value = OptionsBase.NoValue;
		}
	}

	internal class OptionsBaseEx : OptionsBase
	{
		private long peakHoldTimestamp;

		private long overloadTimestamp;

		public OptionsBaseEx()
		{
		}

		protected override void OnValueChanged()
		{
			base.OnValueChanged();
			this.UpdatePeakHold();
			this.UpdateOverload();
		}

		private void UpdatePeakHold()
		{
			// A NaN hold is replaced at once; a NaN value fails the comparison, so it only
			// replaces a held peak after the hold time has expired. The timestamp starts at 0, so
			// the first update after startup always takes the value.
			if (this.Value > this.PeakHoldVal || double.IsNaN(this.PeakHoldVal) || Stopwatch.GetTimestamp() - this.peakHoldTimestamp > OptionsBase.PeakHoldTicks)
			{
				this.PeakHoldVal = this.Value;
				this.peakHoldTimestamp = Stopwatch.GetTimestamp();
			}
		}

		private void UpdateOverload()
		{
			// A value of 1.0 or more sets the flag and restarts the hold; NaN fails this test, so
			// Reset never sets the overload.
			if (this.Value >= 1.0)
			{
				this.Overload = true;
				this.overloadTimestamp = Stopwatch.GetTimestamp();
				return;
			}
			// The flag clears only on a later update below 1.0 that arrives after the hold time,
			// so it stays set while no new values come in.
			if (this.Overload && Stopwatch.GetTimestamp() - this.overloadTimestamp > OptionsBase.OverloadHoldTicks)
			{
				this.Overload = false;
			}
		}
	}

	internal class OptionsBaseOtherChannel : OptionsBase
	{
		private long peakHoldTimestamp;

		public OptionsBaseOtherChannel()
		{
		}

		protected override void OnValueChanged()
		{
			base.OnValueChanged();
			this.UpdatePeakHold();
		}

		private void UpdatePeakHold()
		{
			if (this.Value > this.PeakHoldVal || double.IsNaN(this.PeakHoldVal) || Stopwatch.GetTimestamp() - this.peakHoldTimestamp > OptionsBase.PeakHoldTicks)
			{
				this.PeakHoldVal = this.Value;
				this.peakHoldTimestamp = Stopwatch.GetTimestamp();
			}
		}
	}

	public class Options
	{
		private readonly double minimumLevel;

		private double level;

		private MeterDisplayType displayType;

		private MeterFormatConverter.SingleMeterBarInfo meterInfo;

		public Options(double minimumLevel)
		{
			this.minimumLevel = minimumLevel;
			this.Reset();
		}

		public double DecibelLevel
		{
			get { return this.level; }
			private set { this.level = value; }
		}

		public MeterDisplayType DisplayType
		{
			private get { return this.displayType; }
			set { this.displayType = value; }
		}

		public MeterFormatConverter.SingleMeterBarInfo MeterInfo
		{
			get { return this.meterInfo; }
			set { this.meterInfo = value; }
		}

		public double DisplayValue
		{
			get { return ImageScopeServerLayout.ExitPlugin(this.DecibelLevel, this.DisplayType); }
		}

		public void Update()
		{
			double lowest = this.minimumLevel;

			// Get the level of each meter channel and keep the lowest one
			if (this.MeterInfo != null)
			{
				foreach (MeterEntry entry in this.MeterInfo.MeterEntries)
				{
					double linear = AspectLayoutServerLayout.DeployIcon(entry);
					double value;
					if (double.IsNaN(linear) || linear <= 0.0)
					{
						value = this.minimumLevel;
					}
					else
					{
						// Converts a linear amplitude to decibels, e.g. 0.5 gives about -6.02 dB;
						// zero, negative or NaN readings have no logarithm and take minimumLevel
						// instead.
						value = 20.0 * Math.Log10(linear);
					}
					lowest = Math.Min(lowest, value);
				}
			}
			this.DecibelLevel = lowest;
		}

		public void Reset()
		{
			this.DecibelLevel = this.minimumLevel;
		}
	}
}
