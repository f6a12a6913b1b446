/*
 * Binds the base ConfiguredDeviceDetector to the LDE device checker, configuration provider and
 * devices host. It is exported as one shared part under both the base type and its own type, the
 * latter being used by the auto-disconnector.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteBulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice;

namespace LiveDanteExpansion.DualDomain
{
    [Export( typeof( ConfiguredDeviceDetector ) )]
    [Export]
    [PartCreationPolicy( CreationPolicy.Shared )]
    sealed class LiveDanteExpansionDeviceDetector : ConfiguredDeviceDetector
    {
        #region Construction

        /// <summary>
        /// The base constructor takes the provider before the host, the reverse of this
        /// constructor's order.
        /// </summary>
        [ImportingConstructor]
        LiveDanteExpansionDeviceDetector( LiveDanteExpansionDeviceChecker deviceChecker , DevicesHost devicesHost , DeviceConfigurationProvider configurationProvider ) : base( deviceChecker , configurationProvider , devicesHost ) { }

        #endregion
    }
}
