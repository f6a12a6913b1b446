/*
 * Shared MEF part, exported as IProvidesStaticStreams, that supplies static streams for devices of
 * the Driver.DeviceClassification classification, using the shared ComponentHelper and the
 * dual-domain device source. It differs from ActivityTable only in that classification. When a
 * builder is requested it returns a new ActionConverter, so both providers derive host terminals
 * the same way.
 */
#region Using Directives

using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using System.ComponentModel.Composition;

#endregion

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesStaticStreams))]
    sealed class SymbolService : StaticStreamsProvider
    {
        [ImportingConstructor]
        SymbolService(
            ComponentHelper composition,
            IProvidesBlacklightBridgeDualDomainDevices providesBlacklightBridgeDualDomainDevices)
            : base(
                  Driver.DeviceClassification.Instance,
                  composition,
                  providesBlacklightBridgeDualDomainDevices)
        {
        }

        protected
        override
        DeviceTerminalStreamsBuilder
        BuildDeviceTerminalStreamsBuilder(
            DanteDeviceDriver danteDeviceDriver,
            ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new ActionConverter(danteDeviceDriver, dualDomainDeviceConfiguration);
        }
    }
}
