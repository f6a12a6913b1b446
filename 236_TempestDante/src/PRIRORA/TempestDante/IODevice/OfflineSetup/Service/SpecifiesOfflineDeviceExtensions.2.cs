/*
 * Builds an OfflineDevice from an offline device configuration by copying its UID, saved device
 * and classification names, and the patch bay's input and output audio line counts.
 */
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;


namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Service
{
    /// <summary>
    /// Provides host-side extension methods on selected types.
    /// </summary>
    public static class SpecifiesOfflineDeviceExtensions
    {
        public static OfflineDevice BuildOfflineDevice(this ISpecifiesOfflineDevice config)
        {
            // Arguments are positional, so the input line count must stay ahead of the output line
            // count; a null PatchBaySettings throws here.
            return new OfflineDevice(config.Uid, config.SavedDeviceName,
                config.SavedClassificationName, config.PatchBaySettings.InputAudioLineCount,
                config.PatchBaySettings.OutputAudioLineCount);
        }
    }
}
