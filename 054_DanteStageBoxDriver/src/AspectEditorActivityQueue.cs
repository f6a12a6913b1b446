/*
 * Pushes one gain-conditioning provider's auto-pad switch and operating level down to the gain
 * handlers of each given mic-gain owner. Each owner first gets the auto-pad switch through
 * TestTextFileAndFindStore. Then each handler from its ExtractDeploymentAndFindStore sequence is
 * configured with both parameters.
 */
using System.Collections.Generic;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    internal static class AspectEditorActivityQueue
    {
        public static void PublishDeployment(this IEnumerable<CommandConverterActivityQueue> micGainOwners,
            IProvidesAnalogueGainConditioning analogueGainConditioningProvider)
        {
            PriroraAssert.Assert(analogueGainConditioningProvider != null, "analogueGainConditioningProvider != null");
            PriroraAssert.Assert(micGainOwners != null, "micGainOwners != null");
            foreach (var owner in micGainOwners)
            {
                owner.TestTextFileAndFindStore(analogueGainConditioningProvider.AutoPadEnable);
                foreach (var handler in owner.ExtractDeploymentAndFindStore)
                {
                    // OperatingLevel is read once for every handler, so a provider whose
                    // OperatingLevel getter throws fails at the first handler it reaches.
                    handler.ConfigureDeviceGainRangeModifiers(
                        analogueGainConditioningProvider.AutoPadEnable,
                        analogueGainConditioningProvider.OperatingLevel);
                }
            }
        }
    }
}
