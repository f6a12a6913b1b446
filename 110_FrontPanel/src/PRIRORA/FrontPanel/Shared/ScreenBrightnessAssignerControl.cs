/*
 * Assigner control that drives one screen's brightness from an assigner real value. Prepare data
 * is cloned and turned into a law using the current min and max limits. Display stores the
 * incoming value, and RequestBrightness maps it through the law, or uses NONE when there is no
 * law. It then clamps the result to the limits and, if it differs from the last applied
 * brightness, arms a 25 ms dispatcher timer. The tick looks the screen up by device id and applies
 * the brightness held in the timer's Tag. Instances are created only through FromScreenSettings.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils.Laws;
using PRIRORA.NetworkTypes;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared
{
	public class ScreenBrightnessAssignerControl : AssignerControl
	{
		#region Fields

		private const uint NONE = 50;  // Default Non-PCS value.

		private static readonly SeverityTraceSource Logger = new SeverityTraceSource("ScreenBrightnessAssignerControl", SourceLevels.Warning);

		private uint maxValue;
		private uint minValue;

		/// <summary>
		/// Created on the application dispatcher, so Tick runs on that thread; Application.Current
		/// must exist when an instance is constructed.
		/// </summary>
		private readonly DispatcherTimer followtimer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher);
		private ILaw law;
		/// <summary>
		/// Physical maximum reported by the screen, which caps MaxValue. It stays at the
		/// constructor's 160 unless the hardware reports its own value.
		/// </summary>
		private uint maxScreenBrightness;
		private string screenDeviceID;
		private RealPrepareEventArgs storedEventArgs;
		/// <summary>
		/// Last real value from Display; it is mapped through law each time brightness is
		/// recomputed.
		/// </summary>
		private double storedValue;
		/// <summary>
		/// Brightness last applied to or read from the screen, used to skip redundant timer runs.
		/// </summary>
		private uint value;

		#endregion Fields

		#region Constructor

		private ScreenBrightnessAssignerControl(int index)
			: base("ScreenBrightnessControl", AssignerRegularity.NotSet, 0, index)
		{
			Logger.TraceEvent(TraceEventType.Information, 0, "Creating ScreenBrightnessAssignerControl {0}.", index);
			// Initial limits are 11 to 160; FromScreenSettings overwrites them from the screen
			// settings straight after construction.
			maxValue = 160;
			minValue = 11;
			maxScreenBrightness = maxValue;
			// Schedule the timer after the last request.
			followtimer.Interval = TimeSpan.FromMilliseconds(25);
			followtimer.Tick += OnSetScreenBrightness;
			// Disable the timer at the outset.
			followtimer.IsEnabled = false;
		}

		#endregion Constructor

		#region static public methods

		public static ScreenBrightnessAssignerControl FromScreenSettings(ScreenSettings screenSettings)
		{
			ScreenBrightnessAssignerControl screenBrightnessControl = new ScreenBrightnessAssignerControl(screenSettings.Index);
			screenBrightnessControl.ProcessScreenInitialState(screenSettings);
			return screenBrightnessControl;
		}

		#endregion static public methods

		#region Public Properties

		public uint MaxValue
		{
			private get { return maxValue; }
			set
			{
				// Clamped between minValue and maxScreenBrightness. With a physical max of 100 and
				// a min of 20, setting 150 gives 100 and setting 5 gives 20. The law and the
				// brightness request are then refreshed.
				maxValue = maxScreenBrightness < value ? maxScreenBrightness : value;
				maxValue = minValue > maxValue ? minValue : maxValue;
				BuildLaw();
				RequestBrightness();
			}
		}

		public uint MinValue
		{
			private get { return minValue; }
			set
			{
				// Only capped at the current maximum: with max 100, setting 120 gives 100. There
				// is no lower bound, so 0 is accepted.
				minValue = maxValue < value ? maxValue : value;
				BuildLaw();
				RequestBrightness();
			}
		}

		#endregion Public Properties

		#region Public Methods

		public override void Prepare(PrepareEventArgs e)
		{
			var realPrepareEventArgs = e as RealPrepareEventArgs;

			if (realPrepareEventArgs != null)
			{
				// A copy is kept for later law rebuilds. A prepare that is not real drops both the
				// stored args and the law, so brightness falls back to NONE.
				storedEventArgs = (RealPrepareEventArgs)realPrepareEventArgs.Clone();
				BuildLaw();
				return;
			}

			storedEventArgs = null;
			law = null;
		}

		public override void Display(ValueEventArgs e)
		{
			var realValueEventArgs = e as RealValueEventArgs;

			// Values that are not real are ignored, and the last stored value stays in place.
			if (realValueEventArgs == null)
				return;

			storedValue = realValueEventArgs.RealValue;
			RequestBrightness();
		}

		#endregion Public Methods

		#region Private Methods

		private void ProcessScreenInitialState(ScreenSettings screenSettings)
		{
			Logger.TraceEvent(TraceEventType.Information, 0, "Screen {0} detected. Configuration Limits: min {1}, max {2}", screenSettings.DeviceName, minValue, maxValue);

			// Cache the current screen deviceID and limits.
			screenDeviceID = screenSettings.DeviceId;
			maxValue = screenSettings.UpperBrightnessLimit;
			minValue = screenSettings.LowerBrightnessLimit;

			// A zero upper limit is only logged. In RequestBrightness, max 0 and min 11 clamp
			// every request to 0 and then up to 11.
			if (maxValue == 0)
				Logger.TraceEvent(TraceEventType.Warning, 0, "Screen {0} maximum brightness set to 0", screenSettings.DeviceName);

			uint currentValue;
			uint currentLimit;

			// On failure, value stays 0 and maxScreenBrightness stays at 160, which is what the
			// warning reports.
			if (ScreenUtils.GetScreenBrightnessLimitAndValue(screenSettings.DeviceName, screenSettings.DeviceIndex, out currentValue, out currentLimit))
			{
				Logger.TraceEvent(TraceEventType.Information, 0, "Screen {0} initial brightness {1}, physical max {2}", screenSettings.DeviceName, currentValue, currentLimit);

				// Cache the values retrieved.
				value = currentValue;
				maxScreenBrightness = currentLimit;

				// The configured upper limit is capped at the physical maximum; the lower limit is
				// not checked against it.
				if (maxValue > maxScreenBrightness)
				{
					Logger.TraceEvent(TraceEventType.Warning, 0, "Screen {0} Upper brightness limit {1} was bigger than maximum screen brightness {2}", screenSettings.DeviceName, maxValue, currentLimit);

					// Ok we need to log this because someone can be stupid enough to copy a device id from one and put it in the config file for another.
					// And that is a very difficult situation to debug unfortunately.
					maxValue = maxScreenBrightness;
				}
			}
			else
				Logger.TraceEvent(TraceEventType.Warning, 0, "Unable to retrieve current and maximum brightness settings for screen {0}. Default to Current: {1} Max: {2}", screenSettings.DeviceName, value, maxScreenBrightness);
		}

		private void BuildLaw()
		{
			// Without stored prepare data there is no law. The getters feed in the current limits,
			// so the law is rebuilt whenever the prepare data or either limit changes.
			law = storedEventArgs != null ? LawBuilder.MakeMeALaw(storedEventArgs, MaxValue, MinValue, 0.25, false, null) : null;
		}

		private void OnSetScreenBrightness(object sender, EventArgs e)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("ScreenBrightnessControl.RequestBrightnessChange");

				// Disabled first, so each arming leads to one apply; Tag holds the brightness set
				// by the latest RequestBrightness.
				followtimer.IsEnabled = false;
				uint brightness = (uint)followtimer.Tag;

				// The screen is looked up again on every tick. If it can no longer be found, the
				// tick only logs and skips the update.
				ScreenSettings screenSettings = Singleton<ScreenConfiguration>.Instance.GetScreenByDeviceId(screenDeviceID);

				if (screenSettings == null)
				{
					Logger.TraceEvent(TraceEventType.Warning, 0, "Unable to determine screen settings for {0}. Brightness will not be updated for this device", screenDeviceID);
					return;
				}

				ScreenUtils.SetScreenBrightness(screenSettings.DeviceName, screenSettings.DeviceIndex, brightness);
				// Recorded only after the set call, so a failed lookup leaves value unchanged and
				// the next request tries again.
				value = brightness;
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		private void RequestBrightness()
		{
			// Nothing is requested until ProcessScreenInitialState has cached a device id; until
			// then the limit setters only rebuild the law.
			if (string.IsNullOrEmpty(screenDeviceID))
				return;

			uint brightness;

			// With no law and limits of 20 to 100, NONE (50) is used as is; with limits of 60 to
			// 100 it is raised to 60.
			if (law != null)
				brightness = (uint)law.FunctionToControl(storedValue);
			else
				brightness = NONE;

			// Both bounds are enforced here, so the NONE fallback also respects the limits.
			if (brightness > MaxValue)
				brightness = MaxValue;
			// Max is applied before min, so if MinValue is above MaxValue the minimum wins.
			if (brightness < MinValue)
				brightness = MinValue;

			// If the target equals the applied brightness, any pending change is cancelled;
			// otherwise the target is put in Tag and the timer is started.
			if (brightness != value)
			{
				followtimer.Tag = brightness;
				followtimer.Start();
			}
			else
				followtimer.Stop();
		}

		#endregion Private Methods
	}
}
