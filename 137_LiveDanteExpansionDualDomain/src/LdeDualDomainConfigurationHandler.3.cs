/*
 * Reacts to each configuration swap in LdeCurrentConfigurationProvider and attaches itself to it
 * in the constructor. Before the swap it calls RegisterTreeNode on the resource collection. After
 * the swap it applies the configuration to the MADI driver, informs the device detector, reapplies
 * it to the Dante driver and finally calls OpenCondition. The provider keeps only its first
 * handler, so any further instance would be ignored.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    class LdeDualDomainConfigurationHandler : IHandlesDualDomainConfiguation, ILiveDanteExpansionInitComponent
    {
        readonly LdeMadiDriverConfigApplier madiDriverConfigApplier;
        readonly ConfiguredLiveDanteExpansionDetector deviceDetector;
        readonly LdeDeviceConfigReapplier deviceConfigReapplier;
        readonly ResourceCollectionOutlineAttribute resourceCollection;

        [ImportingConstructor]
        public LdeDualDomainConfigurationHandler(LdeCurrentConfigurationProvider configurationProvider, LdeMadiDriverConfigApplier madiDriverConfigApplier,
            ConfiguredLiveDanteExpansionDetector deviceDetector, LdeDeviceConfigReapplier deviceConfigReapplier, ResourceCollectionOutlineAttribute resourceCollection)
        {
            this.madiDriverConfigApplier = madiDriverConfigApplier;
            this.deviceDetector = deviceDetector;
            this.deviceConfigReapplier = deviceConfigReapplier;
            this.resourceCollection = resourceCollection;

            // The handler only takes effect once composition has constructed it, so swaps before
            // then are not seen here.
            configurationProvider.AttachConfigurationHandler(this);
        }

        #region	IHandlesDualDomainConfiguration implementation

        public void HandleConfigurationChanging(ISpecifiesDualDomainDevice configuration)
        {
            // Paired with the OpenCondition call at the end of HandleConfigurationChanged, so the
            // two calls bracket every swap.
            resourceCollection.RegisterTreeNode();
        }

        public void HandleConfigurationChanged(ISpecifiesDualDomainDevice configuration)
        {
            PriroraAssert.Assert(configuration != null);

            // The applier reads the provider's CurrentConfiguration rather than this argument. The
            // two are the same here because the provider has already stored the new value before
            // calling Changed.
            madiDriverConfigApplier.ApplyConfiguration();

            deviceDetector.HandleDualDomainConfigChanged(configuration);
            // Runs after the detector update and before OpenCondition; keep this order when adding
            // steps.
            deviceConfigReapplier.ApplyDualDomainConfigToDanteDriver(configuration);
            resourceCollection.OpenCondition();
        }

        #endregion
    }
}
