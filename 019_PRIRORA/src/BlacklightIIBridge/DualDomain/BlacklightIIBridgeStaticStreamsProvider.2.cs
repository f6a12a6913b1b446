/*
 * Exports one shared IProvidesStaticStreams for devices with the Blacklight II Bridge
 * classification. MEF supplies the shared streams builder and the dual-domain device list, which
 * go to the base along with that classification. Whenever the base calls the override, it gets a
 * bridge terminal builder for the given driver and configuration.
 */
using System.ComponentModel.Composition;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DanteBulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace BlacklightIIBridge.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesStaticStreams))]
    internal sealed class BlacklightIIBridgeStaticStreamsProvider : PRIRORA.DualDomainRouting.StaticStreamsProvider
    {
        [ImportingConstructor]
        private BlacklightIIBridgeStaticStreamsProvider(BlacklightBridgeStreamsBuilder streamsBuilder,
                            IProvidesBlacklightBridgeDualDomainDevices dualDomainDevices)
                : base(PRIRORA.BlacklightIIBridge.Driver.DeviceClassification.Instance,
                       streamsBuilder,
                       dualDomainDevices)
        {
        }

        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(
            DanteDeviceDriver danteDeviceDriver,
            ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            // This constructor throws ArgumentException when the driver or its NetHost is null.
            return new BlacklightBridgeDeviceTerminalStreamsBuilder(danteDeviceDriver, dualDomainDeviceConfiguration);
        }
    }
}
