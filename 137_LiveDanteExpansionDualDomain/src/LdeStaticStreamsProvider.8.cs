/*
 * Supplies dual-domain static streams for LDE devices by handing the LDE classification, LDE
 * streams builder and current configuration provider to StaticStreamsProvider. Its one override
 * makes the base build an LdeDeviceTerminalStreamsBuilder for each driver and configuration pair,
 * so the LDE MADI terminal is derived from the driver's host.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;

    using PRIRORA.DualDomainRouting;
    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.IODevice;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Routing.Construction;

    /// <summary>
    ///  Builds dual-domain streams to devices with configured stream spec segment and LDE device terminal spec segment src.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesStaticStreams))]
    internal sealed class LdeStaticStreamsProvider : StaticStreamsProvider
    {
        #region Constructors and Destructors

        /// <summary>
        /// Private, so only MEF creates it.
        /// </summary>
        [ImportingConstructor]
        private LdeStaticStreamsProvider(
            LiveDanteExpansionDeviceClassification ledDeviceClassification, 
            LdeDualDomainStreamsBuilder ldeDualDomainStreamsBuilder, 
            LdeCurrentConfigurationProvider ledDualDomainDeviceConfig)
            : base(ledDeviceClassification, ldeDualDomainStreamsBuilder, ledDualDomainDeviceConfig)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Any driver without a NetHost makes this throw ArgumentException from the new builder's
        /// constructor.
        /// </summary>
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(
            DanteDeviceDriver danteDeviceDriver, 
            ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new LdeDeviceTerminalStreamsBuilder(danteDeviceDriver, dualDomainDeviceConfiguration);
        }

        #endregion
    }
}
