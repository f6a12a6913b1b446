/*
 * Pushes one device's gain conditioning into each channel. For every channel, its
 * AddEditorAndReplaceBuilder hook first receives the auto-pad switch. Then every gain handler the
 * channel yields is given the auto-pad switch and the operating level as device-level range
 * modifiers.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    internal static class GainConditioningExtensions
    {
        #region Public methods

        public static void ApplyGainConditioning([NotNull] this IEnumerable<ClientSettingsEditorSerializer> channels, [NotNull] IProvidesAnalogueGainConditioning gainConditioning)
        {
            foreach (var channel in channels)
            {
                channel.AddEditorAndReplaceBuilder(gainConditioning.AutoPadEnable);

                foreach (var handler in channel.RemoveCommandAndReplaceBuilder)
                {
                    // OperatingLevel is read once per handler, so a channel that yields no
                    // handlers never reads it.
                    handler.ConfigureDeviceGainRangeModifiers(gainConditioning.AutoPadEnable, gainConditioning.OperatingLevel);
                }
            }
        }

        #endregion
    }
}
