/*
 * A shared MEF part exported as IProvidesStaticStreams, built only by the container through the
 * private importing constructor. The container supplies the shared bridge streams builder and the
 * source of dual-domain devices, and these go to the base together with the device classification.
 * Whenever the base asks for a per-device builder, this override returns a
 * BlacklightBridgeDeviceTerminalStreamsBuilder. That gives the device a terminal on port 1 of its
 * own host.
 */
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.BlacklightIIBridge.Driver;
using System.ComponentModel.Composition;

namespace BlacklightIIBridge.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesStaticStreams))]
    internal sealed class BlacklightBridgeStaticStreamsProvider : StaticStreamsProvider
    {
        /// <summary>
        /// Private, so only the composition container can create it; CreationPolicy.Shared means
        /// one instance per container.
        /// </summary>
        [ImportingConstructor]
        private BlacklightBridgeStaticStreamsProvider(BlacklightBridgeStreamsBuilder blacklightBridgeStreamsBuilder, IProvidesBlacklightBridgeDualDomainDevices providesBlacklightBridgeDualDomainDevices)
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
