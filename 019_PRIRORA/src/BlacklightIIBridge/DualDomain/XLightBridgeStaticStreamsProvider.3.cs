using System.ComponentModel.Composition;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DanteBulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace BlacklightIIBridge.DualDomain
{
    /// <summary>
    /// Supplies static streams for the XLight bridge classification, sharing the builder and device
    /// list type with the Blacklight II provider.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesStaticStreams))]
    internal sealed class XLightBridgeStaticStreamsProvider : StaticStreamsProvider
    {
        [ImportingConstructor]
        private XLightBridgeStaticStreamsProvider(BlacklightBridgeStreamsBuilder streamsBuilder,
                           IProvidesBlacklightBridgeDualDomainDevices dualDomainDevices)
                : base(PRIRORA.XLightBridge.Driver.DeviceClassification.Instance,
                       streamsBuilder,
                       dualDomainDevices)
        {
        }

        /// <summary>
        /// Same per-device builder as Blacklight II; changing it there changes routing for both
        /// models.
        /// </summary>
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(
            DanteDeviceDriver danteDeviceDriver,
            ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new BlacklightBridgeDeviceTerminalStreamsBuilder(danteDeviceDriver, dualDomainDeviceConfiguration);
        }
    }
}
