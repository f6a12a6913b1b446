/*
 * Reacts to each change of the current configuration in LdeCurrentConfigurationProvider, to which
 * it attaches itself as the handler when constructed. Before a change, it disposes the
 * serializer's function. After the change, it applies the MADI channel limits, informs the
 * detector, reapplies the configuration to the Dante driver and finally reconnects the serializer
 * node.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.UtilsLib;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Handles changes of the current device configuration.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal class LdeDualDomainConfigurationHandler : IHandlesDualDomainConfiguation, ILiveDanteExpansionInitComponent
    {
        private readonly MadiChannelsConfigurationApplier madiChannelsApplier;
        private readonly ConfiguredLiveDanteExpansionDetector detector;
        private readonly LdeDeviceConfigReapplier configReapplier;
        private readonly DiskSerializerSymbolSite serializer;

        [ImportingConstructor]
        public LdeDualDomainConfigurationHandler(
                       LdeCurrentConfigurationProvider configurationProvider,
                       MadiChannelsConfigurationApplier madiChannelsApplier,
                       ConfiguredLiveDanteExpansionDetector detector,
                       LdeDeviceConfigReapplier configReapplier,
                       DiskSerializerSymbolSite serializer)
        {
            this.madiChannelsApplier = madiChannelsApplier;
            this.detector = detector;
            this.configReapplier = configReapplier;
            this.serializer = serializer;

            // If another handler was attached first, this call is only logged as a warning and
            // this instance receives no notifications.
            configurationProvider.AttachConfigurationHandler(this);
        }

        #region IHandlesDualDomainConfiguation

        public void HandleConfigurationChanging(ISpecifiesDualDomainDevice configuration)
        {
            serializer.DisposeFunction();
        }

        public void HandleConfigurationChanged(ISpecifiesDualDomainDevice configuration)
        {
            PriroraAssert.Assert(configuration != null);

            // MadiChannelsConfigurationApplier reads the provider's CurrentConfiguration rather
            // than this argument. Store has already assigned the new value before this call, so
            // both are the same configuration.
            madiChannelsApplier.ApplyCurrentConfiguration();
            detector.HandleDualDomainConfigChanged(configuration);
            configReapplier.ApplyDualDomainConfigToDanteDriver(configuration);

            serializer.ConnectNode();
        }

        #endregion
    }
}
