/*
 * Extension that hands one gain conditioning provider's auto pad switch and operating level to
 * every input driver and to each gain handler that input yields.
 */
using System.Collections.Generic;

using JetBrains.Annotations;

using PRIRORA.DanteStageBox.Driver;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// </summary>
    internal static class ViewHelperDriveConverter
    {
        public static void OrderResource(this IEnumerable<PluginOptionsDriveConverter> micGainOwners,
            IProvidesAnalogueGainConditioning analogueProvider)
        {
            PriroraAssert.Assert(analogueProvider != null, "analogueGainConditioningProvider != null");
            PriroraAssert.Assert(micGainOwners != null, "micGainOwners != null");

            foreach (PluginOptionsDriveConverter inputDriver in micGainOwners)
            {
                // For XmlFileLayoutDriveConverter inputs this call does nothing and only one
                // handler is yielded, so each such input gets a single
                // ConfigureDeviceGainRangeModifiers call.
                inputDriver.ShowTreeNodeAndAddCommand(analogueProvider.AutoPadEnable);

                foreach (var gainOwner in inputDriver.ChangeContextAndAddCommand)
                {
                    // Reading OperatingLevel throws NotSupportedException when the provider is a
                    // DirectoryFactoryDriveConverter.
                    gainOwner.ConfigureDeviceGainRangeModifiers(analogueProvider.AutoPadEnable,
                        analogueProvider.OperatingLevel);
                }
            }
        }
    }
}
