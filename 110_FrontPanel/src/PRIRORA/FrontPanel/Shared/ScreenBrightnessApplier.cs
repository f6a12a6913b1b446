using PRIRORA.NetworkTypes;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Laws;
using PRIRORA.UtilsLib;
using System;
using System.Threading;

namespace PRIRORA.FrontPanel.Shared
{
    /// <summary>
    /// Modifies the brightness of a screen.
    /// </summary>
    public class ScreenBrightnessApplier
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ScreenBrightnessApplier", System.Diagnostics.SourceLevels.Warning);

        /// <summary>
        /// Used when the device id is empty or no law has been built yet.
        /// </summary>
        private const uint defaultBrightness = 50;

        private uint maxBrightness; // maximum screen brightness
        private uint minBrightness; // minimum screen brightness
        private ILaw brightnessLaw;

        private double brightnessPercent = 0.0;
        private bool isInStandby = false;

        /// <summary>
        /// Ceiling for MaxValue. It comes from the configured upper limit unless the screen reports
        /// its own physical maximum.
        /// </summary>
        private readonly uint physicalMaxBrightness; // maximum possible screen brightness

        private readonly ScreenSettings screen;
        private readonly AutoResetEvent brightnessChanged = new AutoResetEvent(false);
        private RealPrepareEventArgs lawPrepareArgs;
        private readonly int brightnessDelay;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="screenSettings">The screen to apply brightness.</param>
        public ScreenBrightnessApplier(ScreenSettings screenSettings)
        {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Creating ScreenBrightnessApplier {0} ({1}).", screenSettings.Name, screenSettings.DeviceId);

            screen = screenSettings;

            brightnessDelay = screenSettings.BrightnessDelay;
            maxBrightness = screenSettings.UpperBrightnessLimit;
            minBrightness = screenSettings.LowerBrightnessLimit;

            // Update maximum brightness range
            physicalMaxBrightness = maxBrightness;

            // A zero upper limit means the settings give no range, so 11..160 is used instead.
            if (maxBrightness == 0)
            {
                minBrightness = 11;
                maxBrightness = 160;
                physicalMaxBrightness = maxBrightness;
            }

            uint currentBrightness, physicalMax;
            if (ScreenUtils.GetScreenBrightnessLimitAndValue(screenSettings.DeviceName, screenSettings.DeviceIndex, out currentBrightness, out physicalMax))
            {
                // Update maximum brightness range
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Screen {0} initial brightness {1}, physical max {2}", screenSettings.DeviceName, currentBrightness, physicalMax);

                physicalMaxBrightness = physicalMax;
                // A configured upper limit above the screen's reported maximum is clamped to it;
                // for example, 200 with a physical max of 160 becomes 160.
                if (maxBrightness > physicalMaxBrightness)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Screen {0} Upper brightness limit {1} was bigger than maximum screen brightness {2}", screenSettings.DeviceName, maxBrightness, physicalMax);
                    maxBrightness = physicalMaxBrightness;
                }
            }
            else
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Unable to retrieve current and maximum brightness settings for screen {0}.", screenSettings.Id);
            }

            // Background thread, so it does not keep the process alive at exit.
            Thread thread = new Thread(UpdateBrightness)
            {
                IsBackground = true,
                Name = "Screen Brightness Update Thread " + screenSettings.DeviceId
            };

            thread.Start();

            // Register thread for cleanup
            ThreadManager.Add(thread);
        } // Constructor()

        /// <summary>
        /// Return the device id of the screen we're controlling.
        /// </summary>
        public string DeviceId
        {
            get
            {
                return screen.DeviceId;
            }
        }

        /// <summary>
        /// Sets the maximum screen brightness.
        /// </summary>
        public uint MaxValue
        {
            private get => maxBrightness;
            set
            {
                // Clamp to the physical max first, then raise to at least the minimum, so max
                // never drops below min.
                maxBrightness = physicalMaxBrightness < value ? physicalMaxBrightness : value;
                maxBrightness = minBrightness > maxBrightness ? minBrightness : maxBrightness;

                // UpdateLaw asserts that prepare args are set, so UpdateLaw(RealPrepareEventArgs)
                // must be called before MaxValue or MinValue.
                UpdateLaw();
            }
        }

        /// <summary>
        /// Sets the minimum screen brightness.
        /// </summary>
        public uint MinValue
        {
            private get => minBrightness;
            set
            {
                // Min is capped at the current max; for example, setting 200 while max is 160
                // gives 160.
                minBrightness = maxBrightness < value ? maxBrightness : value;

                UpdateLaw();
            }
        } // MinBrightness

        /// <summary>
        /// Sets the law used when changing brightness.
        /// </summary>
        /// <param name="prepareEventArgs">The prepare event args specifying the law to use or null to reset to default.</param>
        public void UpdateLaw(RealPrepareEventArgs prepareEventArgs)
        {
            lawPrepareArgs = prepareEventArgs;
            UpdateLaw();
        }

        private void UpdateLaw()
        {
            PriroraAssert.Assert(lawPrepareArgs != null, "Unable to update the brightness law without valid prepare args");

            // Rebuilt whenever the limits change, so the law always maps across the current
            // min..max range.
            brightnessLaw = LawBuilder.MakeMeALaw(lawPrepareArgs, MaxValue, MinValue, 0.25, false, null);
        }

        /// <summary>
        /// Convert percentage brightness to a screen actual brightness level.
        /// </summary>
        /// <param name="percentageBrightness">The percentage brightness value.</param>
        /// <returns>The screen hardware brightness value.</returns>
        public uint GetBrightness(double percentageBrightness)
        {
            // The default value is returned before any law lookup when the device id is empty.
            if (string.IsNullOrEmpty(screen.DeviceId))
            {
                // a null deviceId will cause the loss of one monitor at screen start up
                // spiked JIRA # APP-3282
                return defaultBrightness; //make it Half of the Possible Settings
            }

            uint realValue =
                brightnessLaw != null
                    ? (uint) brightnessLaw.FunctionToControl(percentageBrightness)
                    : defaultBrightness;

            // Results below the minimum are raised to it; there is no clamp to the maximum here.
            if (realValue < MinValue)
            {
                realValue = MinValue;
            }

            return realValue;
        }

        /// <summary>
        /// Set the screen brightness.
        /// </summary>
        /// <param name="brightnessValue">The screen hardware brightness value.</param>
        private bool SetScreenBrightness(uint brightnessValue)
        {
            bool success = ScreenUtils.SetScreenBrightness(screen.DeviceName, screen.DeviceIndex, brightnessValue);

            if (success)
                trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Screen {0} successfully set to {1} brightness", screen.DeviceId, brightnessValue);
            else
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Screen {0} failed to set to {1} brightness", screen.DeviceId, brightnessValue);

            return success;
        }

        private void UpdateBrightness()
        {
            // The loop wakes only when signalled. The auto-reset event coalesces several Set calls
            // into one pass that reads the latest values.
            ThreadManager.Add();

            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                brightnessChanged.WaitOne();

                double brightnessValue = brightnessPercent;
                // Standby overrides the percentage and writes 0, bypassing the minimum clamp in
                // GetBrightness.
                uint screenValue = isInStandby ? 0 : GetBrightness(brightnessValue);

                if (!SetScreenBrightness(screenValue))
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, $"Failed to set brightness to {screenValue} for screen {DeviceId}");
                }
                // Rate limit: changes arriving during the sleep are applied together on the next
                // wake.
                Thread.Sleep(brightnessDelay);
            }
        }

        /// <summary>
        /// Sets the brightness of the screen based on the physical limits of the screen.
        /// </summary>
        /// <param name="brightnessToSet">The percentage brightness value.</param>
        public void SetBrightnessPercent(double brightnessToSet)
        {
            // Only stores the value and signals; the hardware write happens on the update thread.
            brightnessPercent = brightnessToSet;
            brightnessChanged.Set();
        }

        /// <summary>
        /// Sets the screen to standby brightness.
        /// </summary>
        public void SetScreenToStandby(bool isScreenInStandby)
        {
            isInStandby = isScreenInStandby;
            brightnessChanged.Set();
        }
    } // Class ScreenBrightnessApplier
} // Namespace PRIRORA.FrontPanel.Shared
