/*
 * Forwards LDE device configuration changes to the parts that must react to them. The constructor
 * registers this object as the handler on LdeCurrentConfigurationProvider. The provider calls
 * HandleConfigurationChanging before it stores a new configuration and HandleConfigurationChanged
 * after. Before a change, a plugin-layout function is inserted. After it, the MADI channels,
 * detected devices and device config are reapplied in that order, and then the menu is formatted.
 */
using System.ComponentModel.Composition;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.DualDomainRouting;
using PRIRORA.UtilsLib;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Calls the various aspects of the LDE that require configuration changes to be applied
    /// as a result of device configuration updates.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal class LdeConfigurationChangesHandler : IHandlesDualDomainConfiguation, ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        public LdeConfigurationChangesHandler(
            LdeCurrentConfigurationProvider configurationProvider,
            LdeMadiChannelsConfigurationApplier madiChannelsApplier,
            ConfiguredLiveDanteExpansionDetector detector,
            LdeDeviceConfigReapplier deviceConfigReapplier,
            PluginLayoutEditorSerializer pluginLayout)
        {
            this.madiChannelsApplier = madiChannelsApplier;
            this.detector = detector;
            this.deviceConfigReapplier = deviceConfigReapplier;
            this.pluginLayout = pluginLayout;

            // The provider keeps only the first handler it is given and logs and ignores later
            // ones, so this object is notified only if it attaches first.
            configurationProvider.AttachConfigurationHandler(this);
        }

        public void HandleConfigurationChanging(ISpecifiesDualDomainDevice configuration)
        {
            pluginLayout.InsertFunction();
        }

        public void HandleConfigurationChanged(ISpecifiesDualDomainDevice configuration)
        {
            PriroraAssert.Assert(configuration != null);

            // The applier reads the provider's current configuration itself rather than the
            // argument, and it is already updated here. It also listens to the provider's
            // ConfigurationChanged event, which fires just before this handler, so it applies once
            // more in that path.
            madiChannelsApplier.ApplyConfiguration();
            detector.ReapplyConfigurationsToDevices(configuration);
            deviceConfigReapplier.ApplyConfigurationToDevice(configuration);
            pluginLayout.FormatMenu();
        }

        private readonly LdeMadiChannelsConfigurationApplier madiChannelsApplier;
        private readonly ConfiguredLiveDanteExpansionDetector detector;
        private readonly LdeDeviceConfigReapplier deviceConfigReapplier;
        private readonly PluginLayoutEditorSerializer pluginLayout;
    }
}
