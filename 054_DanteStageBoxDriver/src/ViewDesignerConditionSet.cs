/*
 * Applies one source's analogue gain conditioning to a set of input channels: each channel first
 * receives the auto-pad switch directly, then every gain adjustment handler it exposes has its
 * device gain range modifiers configured from that switch and the operating level.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.DanteStageBox.Driver;
    using PRIRORA.TempestDante.IODevice.Control;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Class GainConditioningExtensions.
    /// </summary>
    static class ViewDesignerConditionSet
    {
        /// <summary>
        /// Configures the gain range modifiers of the channels.
        /// </summary>
        /// <param name="channels">The channels.</param>
        /// <param name="gainConditioning">The gain conditioning.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Cannot reduce complexity.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validated everywhere")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validated Everywhere")]
        public static void HideEmulator(this IEnumerable<AssemblyProviderConditionSet> channels, IProvidesAnalogueGainConditioning gainConditioning)
        {
            foreach (AssemblyProviderConditionSet channel in channels)
            {
                // Compensated inputs ignore this call, so for them only the handler loop below has
                // any effect.
                channel.BatchBuildQueueAndPublishAssistant(gainConditioning.AutoPadEnable);

                // A compensated input yields exactly one handler here, its gain driver.
                foreach (GainAdjustmentHandler handler in channel.RebuildViewAndPublishAssistant)
                {
                    // Both values are read from gainConditioning again for every handler rather
                    // than once.
                    handler.ConfigureDeviceGainRangeModifiers(gainConditioning.AutoPadEnable, gainConditioning.OperatingLevel);
                }
            }
        }
    }
}
