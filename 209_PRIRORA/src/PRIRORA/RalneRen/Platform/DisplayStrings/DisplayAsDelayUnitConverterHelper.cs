using PRIRORA.DisplayUtils.DisplayStrings;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace PRIRORA.RalneRen.Platform.DisplayStrings
{
    /// <summary>
    /// Keeps the delay unit conversions (samples to time, frames and distance) on the console's
    /// sample rate, video frame rate and speed of sound settings.
    /// </summary>
    public static class DisplayAsDelayUnitConverterHelper
    {
        public static void RegisterWithSettingsViewerAndHelper()
        {
            SystemSettingsViewer settingsViewer = SystemSettingsViewer.TheSettingsViewer;

            // A setting whose value went away (its function not valid) leaves the last conversion
            // in place.
            settingsViewer.CurrentSampleRate.ValueChanged += (sender, e) =>
            {
                if (settingsViewer.CurrentSampleRate.Value != null)
                {
                    DisplayAsUnitsConverterExtensions.SetSampleRate(settingsViewer.CurrentSampleRate.GetValue());
                }
            };
            settingsViewer.CurrentVideoFrameRate.ValueChanged += (sender, e) =>
            {
                if (settingsViewer.CurrentVideoFrameRate.Value != null)
                {
                    DisplayAsUnitsConverterExtensions.SetFrameRate(settingsViewer.CurrentVideoFrameRate.GetFrameRate());
                }
            };
            settingsViewer.SpeedOfSound.ValueChanged += (sender, e) =>
            {
                if (settingsViewer.SpeedOfSound.Value != null)
                {
                    DisplayAsUnitsConverterExtensions.SetSpeedOfSound(settingsViewer.SpeedOfSound.GetRealValue());
                }
            };
        }
    }
}
