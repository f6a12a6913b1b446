/*
 * Pushes a gain-conditioning provider's auto-pad switch and operating level into a sequence of mic
 * gain owners. Each owner first receives the auto-pad switch through FreeSymbolAndSaveStream, then
 * every gain handler it yields is configured with both the switch and the level.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System.Collections.Generic;
    using PRIRORA.DanteStageBox.Driver;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.UtilsLib;

    internal static class ComponentDictionarySymbolSite
    {
        public static void TogglePlugin(this IEnumerable<AspectTreeSymbolSite> micGainOwners, IProvidesAnalogueGainConditioning analogueGainConditioningProvider)
        {
            // Both arguments are asserted non-null before the loop; an empty owner sequence leaves
            // everything unchanged.
            PriroraAssert.Assert(analogueGainConditioningProvider != null, "analogueGainConditioningProvider != null");
            PriroraAssert.Assert(micGainOwners != null, "micGainOwners != null");

            foreach (AspectTreeSymbolSite micGainParameters in micGainOwners)
            {
                micGainParameters.FreeSymbolAndSaveStream(analogueGainConditioningProvider.AutoPadEnable);

                foreach (var gain in micGainParameters.ClearWindowAndSaveStream)
                {
                    gain.ConfigureDeviceGainRangeModifiers(analogueGainConditioningProvider.AutoPadEnable, analogueGainConditioningProvider.OperatingLevel);
                }
            }
        }
    }
}
