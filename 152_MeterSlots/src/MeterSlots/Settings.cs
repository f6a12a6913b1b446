/*
 * Reduces a set of meter entries to display values in several ways: a colour-band indicator, a
 * smoothed level with peak and overload, a plain maximum and a threshold test. It also holds a
 * meter group description, a control-position law and a meter parameter. Each reducer follows the
 * same order: the caller assigns MeterInfo, calls Update or ExitPlugin to read every entry, and
 * then reads the stored result. Reset or BatchBuildIcon return a reducer to its start level.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;

namespace PRIRORA.MeterSlotsLib
{
	public class ChannelHoldMode : EmulatorScopeServerLayout
	{
		private const double DISABLED_STATE = 9.0;

		private const double SILENCE_LEVEL = 0.0;

		private const double MIN_LEVEL = -80.0;

		private readonly double minimumLevel;

		private double state;

		private double level;

		private bool initialized;

		private MeterFormatConverter.SingleMeterBarInfo channelToDisplay;

		/// <summary>
		/// With MIN_LEVEL at -80 the range is 80 dB, so the fractions below give bands of -62.4 to
		/// -57.6 (green fade), -65.6 to 0 (orange) and -23.2 to -6.4 (red).
		/// </summary>
		private static readonly double LevelRange = Math.Abs(MIN_LEVEL);
		private static readonly double GreenFadeStart = MIN_LEVEL + (ChannelHoldMode.LevelRange * 0.22);
		private static readonly double GreenFadeEnd = MIN_LEVEL + (ChannelHoldMode.LevelRange * 0.28);
		private static readonly double OrangeEnd = MIN_LEVEL + (ChannelHoldMode.LevelRange * 1);
		private static readonly double OrangeStart = MIN_LEVEL + (ChannelHoldMode.LevelRange * 0.18);
		private static readonly double RedEnd = MIN_LEVEL + (ChannelHoldMode.LevelRange * 0.92);
		private static readonly double RedStart = MIN_LEVEL + (ChannelHoldMode.LevelRange * 0.71);

		public ChannelHoldMode()
			: this(MIN_LEVEL)
		{
		}

		public ChannelHoldMode(double minimumLevel)
		{
			this.minimumLevel = minimumLevel;
			this.BatchBuildIcon();
		}

		public MeterFormatConverter.SingleMeterBarInfo MeterInfo
		{
			get { return this.channelToDisplay; }
			set { this.channelToDisplay = value; }
		}

		public double EditDrive
		{
			// Stays 1 up to -62.4 dB and falls linearly to 0 at -57.6 dB; a level of -60 gives 1 -
			// 2.4/4.8 = 0.5.
			get { return 1 - Math.Min((Math.Max(GreenFadeStart, this.level) - GreenFadeStart) / (GreenFadeEnd - GreenFadeStart), 1); }
		}

		public double AttachContext
		{
			// Rises from 0 at -65.6 dB to 1 at 0 dB; a level of -40 gives 25.6/65.6, about 0.39.
			get { return Math.Min((Math.Max(OrangeStart, this.level) - OrangeStart) / (OrangeEnd - OrangeStart), 1); }
		}

		public double CloseFunction
		{
			// Rises from 0 at -23.2 dB to 1 at -6.4 dB; a level of -10 gives 13.2/16.8, about
			// 0.79.
			get { return Math.Min((Math.Max(RedStart, this.level) - RedStart) / (RedEnd - RedStart), 1); }
		}

		public bool ShowXmlFile
		{
			get { return this.state == ChannelHoldMode.DISABLED_STATE; }
		}

		public void ExitPlugin()
		{
			double signal = double.NaN;
			if (this.MeterInfo != null)
			{
				foreach (MeterEntry entry in this.MeterInfo.MeterEntries)
				{
					double value = AspectLayoutServerLayout.DeployIcon(entry);
					if (signal.CompareTo(value) < 0)
					{
						signal = value;
					}
				}
			}

			if (double.IsNaN(signal))
			{
				// Before initialization a missing reading keeps the DISABLED_STATE marker; once
				// initialized it counts as silence (0.0).
				if (this.initialized)
				{
					signal = ChannelHoldMode.SILENCE_LEVEL;
				}
				else
				{
					signal = ChannelHoldMode.DISABLED_STATE;
				}
			}

			this.state = signal;
			if (this.state == ChannelHoldMode.DISABLED_STATE)
			{
				this.level = this.minimumLevel;
				return;
			}
			// Silence gives Log10(0), negative infinity, which the band properties clamp:
			// EditDrive reports 1 and the other two report 0.
			this.level = 20 * Math.Log10(this.state);
		}

		public void BatchBuildIcon()
		{
			this.level = this.minimumLevel;
			this.state = ChannelHoldMode.DISABLED_STATE;
		}
	}

	/// <summary>
	/// Tracks a smoothed decibel level that moves toward the newest reading at a rate per second, a
	/// peak kept at or above that level, and an overload flag recomputed on each Update.
	/// </summary>
	public class AnalysisFilter
	{
		private readonly double minimumLevel;

		private MeterDisplayType displayType;

		private double linearMinimum;

		private double linearMaximum;

		private double level;

		private double peakLevel;

		private long lastTimestamp;

		private MeterFormatConverter.SingleMeterBarInfo meterInfo;

		private bool isOverloaded;

		public MeterFormatConverter.SingleMeterBarInfo MeterInfo
		{
			get { return this.meterInfo; }
			set { this.meterInfo = value; }
		}

		public double DisplayLevel
		{
			get { return ImageScopeServerLayout.ExitPlugin(this.level, this.displayType); }
		}

		public double DisplayPeakLevel
		{
			get { return ImageScopeServerLayout.ExitPlugin(this.peakLevel, this.displayType); }
		}

		public bool IsOverloaded
		{
			get { return this.isOverloaded; }
			private set { this.isOverloaded = value; }
		}

		public AnalysisFilter(double minimumLevel)
		{
			this.minimumLevel = minimumLevel;
			this.level = this.minimumLevel;
			this.peakLevel = this.minimumLevel;
		}

		private static bool IsValidLevel(double value)
		{
			return !double.IsNaN(value) && value > 0.0;
		}

		public void SetDisplayType(MeterDisplayType displayType)
		{
			this.displayType = displayType;
			// Converts the display type's decibel bounds to linear amplitudes, e.g. -60 dB gives
			// 0.001; until this runs both bounds are 0, and ToClampedDecibels clamps with them.
			this.linearMinimum = Math.Pow(10, 0.05 * ImageScopeServerLayout.QuoteAddin(this.displayType));
			this.linearMaximum = Math.Pow(10, 0.05 * ImageScopeServerLayout.ProcessTextFile(this.displayType));
		}

		public void Update()
		{
			// Cleared first so the flag reflects only this call's entries; with no MeterInfo the
			// method returns and keeps level and peak.
			this.IsOverloaded = false;
			double newLevel = this.minimumLevel;
			double newPeak = this.minimumLevel;
			if (!this.ReadMeters(ref newLevel, ref newPeak))
			{
				return;
			}
			long timestamp = Stopwatch.GetTimestamp();
			// On the first call lastTimestamp is 0, so the interval is large and the clamp below
			// limits the move to the full distance.
			double elapsedSeconds = (double)(timestamp - this.lastTimestamp) / (double)Stopwatch.Frequency;
			this.lastTimestamp = timestamp;
			bool rising = newLevel >= this.level;
			double step = ImageScopeServerLayout.CloseFunction(rising, this.level, this.displayType, null, null);
			step *= elapsedSeconds;
			// Caps the scaled step at the remaining distance so the level never overshoots: rising
			// from -30 toward -20 with a step of 50 moves by 10; falling from -20 toward -30 with
			// a step of -4 gives -24.
			step = (rising ? Math.Min(step, newLevel - this.level) : Math.Max(step, newLevel - this.level));
			this.level += step;
			this.peakLevel = Math.Max(newPeak, this.level);
		}

		public void ResetLevel()
		{
			this.level = this.minimumLevel;
		}

		private bool ReadMeters(ref double maxLevel, ref double maxPeak)
		{
			MeterFormatConverter.SingleMeterBarInfo info = this.MeterInfo;
			if (info == null)
			{
				return false;
			}
			// Both results start at minimumLevel from the caller, so they never fall below it;
			// each entry must supply at least two values, level first and peak second.
			foreach (MeterEntry entry in info.MeterEntries)
			{
				double[] values = AspectLayoutServerLayout.PrintStub(entry);
				double entryLevel;
				double entryPeak;
				switch (AspectLayoutServerLayout.SearchPartition(entry))
				{
					case PackageSiteServerLayout.nextPropStore:
						// These readings are linear: the level is clamped to the display range
						// before conversion, the peak is not.
						entryLevel = this.ToClampedDecibels(values[0]);
						entryPeak = this.ToDecibels(values[1]);
						break;
					case PackageSiteServerLayout.syncObjectCache:
						// These readings are already in decibels and are used unchanged.
						entryLevel = values[0];
						entryPeak = values[1];
						break;
					default:
						throw new NotSupportedException("Unsupported meter signal format");
				}
				maxLevel = Math.Max(maxLevel, entryLevel);
				maxPeak = Math.Max(maxPeak, entryPeak);
				// Once one entry reports overload, the rest are not asked.
				if (!this.IsOverloaded)
				{
					this.IsOverloaded = AspectLayoutServerLayout.DisconnectAspect(entry);
				}
			}
			return true;
		}

		private double ToClampedDecibels(double linear)
		{
			if (!AnalysisFilter.IsValidLevel(linear))
			{
				return this.minimumLevel;
			}
			return 20.0 * Math.Log10(Utils.AspectStreamServerLayout.EnablePane<double>(linear, this.linearMinimum, this.linearMaximum));
		}

		private double ToDecibels(double linear)
		{
			if (!AnalysisFilter.IsValidLevel(linear))
			{
				return this.minimumLevel;
			}
			return 20.0 * Math.Log10(linear);
		}
	}

	/// <summary>
	/// Keeps the largest reading among the entries, replacing each NaN or non-positive reading with
	/// minimumLevel, which is also the result when there are no entries or no MeterInfo.
	/// </summary>
	public class Edit
	{
		private readonly double minimumLevel;

		private double level;

		private MeterDisplayType displayType;

		private MeterFormatConverter.SingleMeterBarInfo meterInfo;

		public Edit(double minimumLevel)
		{
			this.minimumLevel = minimumLevel;
			this.Reset();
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

		public double Level
		{
			get { return this.level; }
		}

		public void Update()
		{
			double maximum = this.minimumLevel;
			if (this.MeterInfo != null)
			{
				foreach (MeterEntry entry in this.MeterInfo.MeterEntries)
				{
					double value = AspectLayoutServerLayout.DeployIcon(entry);
					if (double.IsNaN(value) || value <= 0.0)
					{
						value = this.minimumLevel;
					}
					maximum = Math.Max(maximum, value);
				}
			}
			this.level = maximum;
		}

		public void Reset()
		{
			this.level = this.minimumLevel;
		}
	}

	/// <summary>
	/// Compares the largest current reading with a threshold given in decibels; the comparison runs
	/// on linear amplitudes, so the threshold is converted once and stored.
	/// </summary>
	public class ThresholdDetector
	{
		private const double NoLevel = 0.0;

		private double level;

		private double linearThreshold;

		private double threshold;

		private MeterFormatConverter.SingleMeterBarInfo meterInfo;

		public ThresholdDetector(double threshold)
		{
			this.threshold = threshold;
			this.linearThreshold = this.ToLinear(threshold);
		}

		public MeterFormatConverter.SingleMeterBarInfo MeterInfo
		{
			get { return this.meterInfo; }
			set { this.meterInfo = value; }
		}

		public double Threshold
		{
			get { return this.threshold; }
			set
			{
				// Equals treats NaN as equal to NaN, so the conversion reruns only when the
				// threshold really changes.
				if (!this.threshold.Equals(value))
				{
					this.threshold = value;
					this.linearThreshold = this.ToLinear(this.threshold);
				}
			}
		}

		public bool IsAbove
		{
			get { return this.level > this.linearThreshold; }
		}

		public bool IsAtOrAbove
		{
			get { return this.level >= this.linearThreshold; }
		}

		public bool IsBelow
		{
			get { return this.level < this.linearThreshold; }
		}

		public bool IsAtOrBelow
		{
			get { return this.level <= this.linearThreshold; }
		}

		public void Update()
		{
			// No entries, or only NaN readings, leave level at 0, which is below the linear form
			// of any finite threshold.
			double maximum = ThresholdDetector.NoLevel;
			if (this.MeterInfo != null)
			{
				foreach (MeterEntry entry in this.MeterInfo.MeterEntries)
				{
					double value = AspectLayoutServerLayout.DeployIcon(entry);
					if (double.IsNaN(value))
					{
						continue;
					}
					// nextPropStore readings are taken as linear, syncObjectCache readings as
					// decibels converted first; any other format throws.
					switch (AspectLayoutServerLayout.SearchPartition(entry))
					{
						case PackageSiteServerLayout.nextPropStore:
							break;
						case PackageSiteServerLayout.syncObjectCache:
							value = this.ToLinear(value);
							break;
						default:
							throw new NotSupportedException("Unsupported meter signal format");
					}
					maximum = Math.Max(maximum, value);
				}
			}
			this.level = maximum;
		}

		public void Reset()
		{
			this.level = ThresholdDetector.NoLevel;
		}

		private double ToLinear(double decibels)
		{
			// -6 dB gives 10^-0.3, about 0.501, and 0 dB gives 1.
			return Math.Pow(10, 0.05 * decibels);
		}
	}

	/// <summary>
	/// Describes one meter group by index, meter type count, meter count and signal format, which
	/// defaults to nextPropStore.
	/// </summary>
	public class MeterClass
	{
		private readonly short index;

		private readonly short meterTypeCount;

		private readonly int meterCount;

		private PackageSiteServerLayout signalFormat;

		private bool latchOverloads;

		public short Index
		{
			get { return this.index; }
		}

		public short MeterTypeCount
		{
			get { return this.meterTypeCount; }
		}

		public int MeterCount
		{
			get { return this.meterCount; }
		}

		public PackageSiteServerLayout SignalFormat
		{
			get { return this.signalFormat; }
			set { this.signalFormat = value; }
		}

		public bool LatchOverloads
		{
			get { return this.latchOverloads; }
			set { this.latchOverloads = value; }
		}

		public MeterClass(short index, short meterTypeCount, int meterCount)
		{
			this.index = index;
			this.meterTypeCount = meterTypeCount;
			this.meterCount = meterCount;
			this.SignalFormat = PackageSiteServerLayout.nextPropStore;
		}

		public bool Contains(MeterEntry entry)
		{
			// With 2 types and 8 meters, type 1 meter 7 belongs to the group and meter 8 does not.
			return entry.MeterType < this.meterTypeCount && entry.MeterNum < this.meterCount;
		}

		public bool Contains(short meterType, int meterNum)
		{
			return meterType < this.meterTypeCount && meterNum < this.meterCount;
		}

		internal Func<OptionsBase> GetValueFactory()
		{
			// Chosen from SignalFormat at call time: nextPropStore values get peak hold and
			// overload, syncObjectCache values peak hold only, other formats no hold logic.
			switch(this.SignalFormat)
			{
				case PackageSiteServerLayout.syncObjectCache:
					return () => new OptionsBaseOtherChannel();
				case PackageSiteServerLayout.nextPropStore:
					return () => new OptionsBaseEx();
				default:
					return () => new OptionsBase();
			}
		}
	}

	public class PaintingStrategyResult : PRIRORA.DisplayUtils.Laws.ILaw
	{
		private readonly MeterDisplayType displayType;

		private readonly double controlMinimum;

		private readonly double controlMaximum;

		public PaintingStrategyResult(MeterDisplayType displayType, double controlMinimum, double controlMaximum)
		{
			this.displayType = displayType;
			this.controlMinimum = controlMinimum;
			this.controlMaximum = controlMaximum;
		}

		public double ControlToFunction(double controlPosition)
		{
			// The control position is offset by controlMinimum and divided by the span, which
			// inverts FunctionToControl.
			return ImageScopeServerLayout.BatchBuildIcon((controlPosition - this.controlMinimum) / (this.controlMaximum - this.controlMinimum), this.displayType);
		}

		public double FunctionToControl(double functionValue)
		{
			double position = ImageScopeServerLayout.ExitPlugin(functionValue, this.displayType);
			// A position of 0.25 with a control range of 0 to 200 gives 50.
			return this.controlMinimum + (position * (this.controlMaximum - this.controlMinimum));
		}

		public bool UseMe(PrepareEventArgs prepareEventArgs)
		{
			RealPrepareEventArgs realPrepareEventArgs = prepareEventArgs as RealPrepareEventArgs;
			// Applies only to real-valued prepare arguments whose travel bounds exactly equal the
			// display type's bounds; other arguments, including null, give false.
			return realPrepareEventArgs != null && realPrepareEventArgs.TravelMin.Equals(ImageScopeServerLayout.QuoteAddin(this.displayType)) && realPrepareEventArgs.TravelMax.Equals(ImageScopeServerLayout.ProcessTextFile(this.displayType));
		}
	}

	public class SpectrumData : AssistantQueue
	{
		public SpectrumData(string name, int channel, AssignerRegularity regularity, int meterNumber, double initialValue, double minimum, double maximum, string[] labels)
			: base(new RealValueEventArgs(initialValue), minimum, maximum, double.NaN, double.NaN)
		{
			// Attaches a converter that presents this parameter as a linear-scale decibel meter
			// with the given name, channel, meter number and labels.
			base.ReduceDatabase(new XmlFileConverter(name, regularity, channel, meterNumber, DisplayAs.Meter, labels, this, false, ScaleType.Linear, double.NaN, double.NaN, 1.0, DisplayUnits.Decibels), new RegistryEventArgs(this), new DeploymentScope(this));
		}

		protected override void UpdateHardware()
		{
		}
	}
}
