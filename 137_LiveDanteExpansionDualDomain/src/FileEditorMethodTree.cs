/*
 * Reacts to Live Dante Expansion dual domain configuration changes. At construction it registers
 * itself as the configuration handler of TeltanexInvokerMethodTree, which calls
 * HandleConfigurationChanging before a new configuration is stored and HandleConfigurationChanged
 * after. The changed handler then republishes MADI channels, reapplies the configuration to
 * detected devices and then to device config, and finishes with a resource manager call. The
 * changing handler makes the opening resource manager call.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;

namespace LiveDanteExpansion.DualDomain
{
    [Export( typeof(ILiveDanteExpansionInitComponent) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    class FileEditorMethodTree : IHandlesDualDomainConfiguation, ILiveDanteExpansionInitComponent
    {
        readonly QueueResolverMethodTree madiChannelsApplier;
        readonly ConfiguredLiveDanteExpansionDetector deviceDetector;
        readonly DeviceTypeMethodTree configReapplier;
        readonly ResourceManagerMethodTree resourceManager;

        [ImportingConstructor]
        public FileEditorMethodTree(
            TeltanexInvokerMethodTree configurationProvider,
            QueueResolverMethodTree channelsApplier,
            ConfiguredLiveDanteExpansionDetector detector,
            DeviceTypeMethodTree reapplier,
            ResourceManagerMethodTree manager)
        {
            madiChannelsApplier = channelsApplier;
            deviceDetector = detector;
            configReapplier = reapplier;
            resourceManager = manager;

            // Registration is first-wins: if a handler is already attached, the provider logs a
            // warning and this instance receives no callbacks.
            configurationProvider.BuildTextFile( this );
        }

        #region IHandlesDualDomainConfiguration Members

        /// <summary>
        /// The provider calls this before replacing its stored value, so the configuration passed
        /// here is the outgoing one.
        /// </summary>
        public void HandleConfigurationChanging( ISpecifiesDualDomainDevice configuration )
        {
            resourceManager.SearchClient();
        }

        public void HandleConfigurationChanged( ISpecifiesDualDomainDevice configuration )
        {
            PriroraAssert.Assert( configuration != null );

            madiChannelsApplier.PublishPartition();
            deviceDetector.ReapplyConfigurationsToDevices(configuration);
            configReapplier.ApplyConfigurationToDevice( configuration );
            resourceManager.FreeNode();
        }

        #endregion
    }
}
