/*
 * Exposes the system's current sample-rate setting as a device sample-rate status, kept in step
 * with the setting through its change event. A single lazily created instance exists, built on
 * first access to Instance.
 */
using System;

using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace PRIRORA.ConsoleIO
{
    public class ConsoleSampleRateStatus : IODevice.SampleRateStatus
    {
        // Singleton accessor
        public static ConsoleSampleRateStatus Instance
        {
            get
            {
                // Lazy's default mode runs the factory once even when several threads reach here
                // first at the same time.
                return instance.Value;
            }
        }

        // Singleton factory
        private static readonly Lazy<ConsoleSampleRateStatus> instance = new Lazy<ConsoleSampleRateStatus>(() => new ConsoleSampleRateStatus());

        // Singleton constructor
        private ConsoleSampleRateStatus()
        {
            // Subscribing before the first read means a change landing between the two still
            // triggers an update.
            SampleRateSetting.ValueChanged += OnSampleRateSettingChanged;

            UpdateSampleRate();
        }

        private static SampleRateSettingViewer SampleRateSetting
        {
            get { return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate; }
        }

        private void OnSampleRateSettingChanged(object sender, EventArgs e)
        {
            UpdateSampleRate();
        }

        private void UpdateSampleRate()
        {
            // Take the sample rate from the setting and expose it as though it's the device's sample rate

            SampleRate = SampleRateSetting.GetValue();
        }
    }
}
