/*
 * Applies one conditioning source to a set of channel settings. Channel by channel in enumeration
 * order, each channel first receives the source's auto-pad switch, and then every converter that
 * channel exposes receives the whole source.
 */
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.DanteStageBox.Driver;

namespace PRIRORA.DanteStageBox.Driver
{
    static class GainConditioningExtensions
    {
        public static void ApplyGainConditioning(this IEnumerable<TemplateSettings> channels, IProvidesAnalogueGainConditioning conditioning)
        {
            foreach (TemplateSettings channel in channels)
            {
                channel.EditTeltanexAndClearCommand(conditioning.AutoPadEnable);
                foreach (NetworkConverter converter in channel.DisconnectSymbolAndClearCommand)
                {
                    converter.RemoveOutlineAndClearCommand(conditioning);
                }
            }
        }
    }
}
