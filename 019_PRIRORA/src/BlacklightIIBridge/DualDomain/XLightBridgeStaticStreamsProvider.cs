/*
 * A second shared MEF export of IProvidesStaticStreams, distinct from the Blacklight provider only
 * in the DeviceClassification it passes to the base. It takes the same shared bridge streams
 * builder and the same dual-domain device source. Its override also returns a
 * BlacklightBridgeDeviceTerminalStreamsBuilder, so its devices get terminals on port 1 of their
 * hosts. Importers of many IProvidesStaticStreams receive both providers.
 */
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.XLightBridge.Driver;
using System.ComponentModel.Composition;

namespace BlacklightIIBridge.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesStaticStreams))]
    internal sealed class XLightBridgeStaticStreamsProvider : StaticStreamsProvider
    {
        /// <summary>
        /// Private, so only the composition container builds it; the imported streams builder is
        /// the same shared instance that the Blacklight provider receives.
        /// </summary>
        [ImportingConstructor]
        private XLightBridgeStaticStreamsProvider(BlacklightBridgeStreamsBuilder blacklightBridgeStreamsBuilder, IProvidesBlacklightBridgeDualDomainDevices providesBlacklightBridgeDualDomainDevices)
            : base(DeviceClassification.Instance,
                blacklightBridgeStreamsBuilder,
                providesBlacklightBridgeDualDomainDevices)
        {
        }

        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new BlacklightBridgeDeviceTerminalStreamsBuilder(danteDeviceDriver, dualDomainDeviceConfiguration);
        }
    }
}
