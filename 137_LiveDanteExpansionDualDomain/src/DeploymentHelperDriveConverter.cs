/*
 * Pushes the current dual-domain channel configuration to the MADI expansion driver when asked.
 * MEF supplies both collaborators through the private constructor, and EditProject takes the
 * configuration from the options converter and hands it to the driver.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteBulkIO;
using PRIRORA.DanteRouting;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;

namespace LiveDanteExpansion.DualDomain
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeploymentHelperDriveConverter : ILiveDanteExpansionInitComponent
    {
        private readonly ComponentOptionsDriveConverter configuredLiveDanteExpansionIoSpecifier;
        private readonly DanteExpansionMadiDriver danteExpansionMadiDriver;

        [ImportingConstructor]
        private DeploymentHelperDriveConverter(
            ComponentOptionsDriveConverter configuredLiveDanteExpansionIoSpecifier,
            DanteExpansionMadiDriver danteExpansionMadiDriver)
        {
            this.configuredLiveDanteExpansionIoSpecifier = configuredLiveDanteExpansionIoSpecifier;
            this.danteExpansionMadiDriver = danteExpansionMadiDriver;
        }

        /// <summary>
        /// Reads CloseReference each time it is called, so the driver always gets the converter's
        /// configuration as it is at that moment.
        /// </summary>
        internal void EditProject()
        {
            var deviceConfiguration = configuredLiveDanteExpansionIoSpecifier.CloseReference;
            // When no configuration is present, nothing is applied and the call returns silently.
            if (deviceConfiguration != null)
            {
                danteExpansionMadiDriver.ApplyDualDomainChannelsConfiguration(deviceConfiguration, null);
            }
        }
    }
}
