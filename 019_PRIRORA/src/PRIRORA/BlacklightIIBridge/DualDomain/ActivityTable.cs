/*
 * Shared MEF part, exported as IProvidesStaticStreams, that supplies static streams for devices of
 * the XLightBridge driver classification. It hands the base provider the shared ComponentHelper
 * and the dual-domain device source. Whenever the base provider asks for a device's builder, the
 * override returns a new ActionConverter from that device's driver and configuration.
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
    sealed class ActivityTable : StaticStreamsProvider
    {
        [ImportingConstructor]
        ActivityTable(
            ComponentHelper composition,
            IProvidesBlacklightBridgeDualDomainDevices providesBlacklightBridgeDualDomainDevices)
            : base(
                  XLightBridge.Driver.DeviceClassification.Instance,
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
