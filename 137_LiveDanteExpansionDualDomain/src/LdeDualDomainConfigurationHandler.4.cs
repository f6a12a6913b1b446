/*
 * Reacts to LDE dual-domain configuration changes on behalf of the LDE configuration provider. The
 * constructor registers this object as the provider's handler. The provider then calls
 * HandleConfigurationChanging while still holding the old configuration, stores the new one, and
 * calls HandleConfigurationChanged with it. The changed call passes the configuration through the
 * tie-line manager, the detector and the device reapplier in turn, then calls the condition set
 * again.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.LiveDanteExpansion.DualDomain;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Handles dual-domain configuration.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal class LdeDualDomainConfigurationHandler : IHandlesDualDomainConfiguation, ILiveDanteExpansionInitComponent
    {
        private readonly TieLineConfigurationManager tieLineConfigurationManager;
        private readonly ConfiguredLiveDanteExpansionDetector detector;
        private readonly LdeDeviceConfigReapplier configReapplier;
        private readonly FormStreamConditionSet changeHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="LdeDualDomainConfigurationHandler"/> class.
        /// </summary>
        /// <param name="configurationProvider">The <see cref="LdeConfigurationProvider"/>.</param>
        /// <param name="tieLineConfigurationManager">The <see cref="TieLineConfigurationManager"/>.</param>
        /// <param name="detector">The <see cref="ConfiguredLiveDanteExpansionDetector"/>.</param>
        /// <param name="configReapplier">The <see cref="LdeDeviceConfigReapplier"/>.</param>
        /// <param name="changeHandler">The <see cref="FormStreamConditionSet"/>.</param>
        [ImportingConstructor]
        public LdeDualDomainConfigurationHandler(
            LdeConfigurationProvider configurationProvider,
            TieLineConfigurationManager tieLineConfigurationManager,
            ConfiguredLiveDanteExpansionDetector detector,
            LdeDeviceConfigReapplier configReapplier,
            FormStreamConditionSet changeHandler)
        {
            this.tieLineConfigurationManager = tieLineConfigurationManager;
            this.detector = detector;
            this.configReapplier = configReapplier;
            this.changeHandler = changeHandler;
            // The provider keeps only the first handler attached and logs a warning for any later
            // one, so only the first instance ever receives callbacks.
            configurationProvider.SetConfigurationHandler(this);
        }

        /// <inheritdoc/>
        public void HandleConfigurationChanging(ISpecifiesDualDomainDevice configuration) => this.changeHandler.QuoteMenuItem();

        /// <inheritdoc/>
        public void HandleConfigurationChanged(ISpecifiesDualDomainDevice configuration)
        {
            // The provider passes the configuration it has just stored, and it stores only
            // non-null values.
            PriroraAssert.Assert(configuration is not null);
            // The tie-line manager reads the provider's current configuration rather than this
            // argument, which is already the same object here. It is also subscribed to
            // ConfigurationChanged, which the provider raises just before this call, so the MADI
            // driver is handed the configuration twice per change.
            this.tieLineConfigurationManager.ApplyConfiguration();
            this.detector.ReapplyConfigurationsToDevices(configuration);
            this.configReapplier.ApplyConfigurationToDevice(configuration);
            // Runs only after all three steps above have finished. It pairs with the condition-set
            // call made in HandleConfigurationChanging.
            this.changeHandler.EnableLine();
        }
    }
}
