using System.Collections.Generic;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Extension that pushes the device-level AutoPad and operating level controls into every gain
    /// handler of the given channels.
    /// </summary>
    internal static class GainConditioningExtensions
    {
        /// <summary>
        /// Configures the gain range for all gain states.
        /// </summary>
        /// <param name="channels">The channels whose gain ranges are configured.</param>
        /// <param name="gainConditioning">The device-level gain conditioning controls.</param>
        public static void ConfigureGainRanges(this IEnumerable<PluginLayout> channels,
            IProvidesAnalogueGainConditioning gainConditioning)
        {
            foreach (var channel in channels)
            {
                // Runs before the handlers are configured, so each channel gets the AutoPad switch
                // before its gain ranges depend on it.
                channel.LoadDirectoryAndClearServer(gainConditioning.AutoPadEnable);
                foreach (var handler in channel.RebuildContextAndClearServer)
                {
                    // Each handler gets both device controls, so one channel can carry several
                    // handlers that share the same AutoPad and operating level state.
                    handler.ConfigureDeviceGainRangeModifiers(gainConditioning.AutoPadEnable, gainConditioning.OperatingLevel);
                }
            }
        }
    }
}
