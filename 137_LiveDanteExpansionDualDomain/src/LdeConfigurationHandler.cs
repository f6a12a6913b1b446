/*
 * Reacts to configuration commits from LdeCurrentConfigurationProvider, which calls this handler
 * around each stored change. Before the change it calls JoinTreeNode on the activator. After the
 * change it reapplies the MADI channels, the detected devices' configurations and the device
 * configuration, then calls SearchStream, in that fixed order.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.UtilsLib;

namespace LiveDanteExpansion.DualDomain
{
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class LdeConfigurationHandler : IHandlesDualDomainConfiguation, ILiveDanteExpansionInitComponent
    {
        private readonly LdeMadiChannelsConfigurationApplier madiChannelsApplier;
        private readonly ConfiguredLiveDanteExpansionDetector deviceDetector;
        private readonly LdeDeviceConfigReapplier configReapplier;
        private readonly ActivatorDesignerDatabaseEditor configurationActivator;

        [ImportingConstructor]
        public LdeConfigurationHandler(
            LdeCurrentConfigurationProvider configurationProvider,
            LdeMadiChannelsConfigurationApplier channelsApplier,
            ConfiguredLiveDanteExpansionDetector detector,
            LdeDeviceConfigReapplier reapplier,
            ActivatorDesignerDatabaseEditor activator)
        {
            madiChannelsApplier = channelsApplier;
            deviceDetector = detector;
            configReapplier = reapplier;
            configurationActivator = activator;
            // Registering here ties this shared instance to the provider; the provider keeps only
            // the first handler and logs a warning for any later one.
            configurationProvider.RegisterConfigurationHandler(this);
        }

        /// <summary>
        /// The provider calls this before it stores the new value, so the argument is the
        /// configuration being replaced.
        /// </summary>
        public void HandleConfigurationChanging(ISpecifiesDualDomainDevice configuration)
        {
            // About to commit a device state.
            configurationActivator.JoinTreeNode();
        }

        /// <summary>
        /// The provider calls this after it stores the new value, so the argument is the new
        /// current configuration.
        /// </summary>
        public void HandleConfigurationChanged(ISpecifiesDualDomainDevice configuration)
        {
            PriroraAssert.Assert(configuration != null);

            // Device state has been committed.
            madiChannelsApplier.ApplyConfiguration();
            deviceDetector.ReapplyConfigurationsToDevices(configuration);
            configReapplier.ApplyConfigurationToDevice(configuration);
            configurationActivator.SearchStream();
        }
    }
}
