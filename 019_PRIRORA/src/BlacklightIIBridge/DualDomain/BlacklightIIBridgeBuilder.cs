/*
 * Registers MEF parts: one streams builder bound to the bridge protocols and two static stream
 * providers. Each provider stands for one device classification. Because every part is Shared, the
 * container makes a single streams builder and gives it to both providers. The providers also
 * share the same device source and build the same kind of per-device terminal streams builder. The
 * constructors are private, so only the container creates these parts, through the importing
 * constructors.
 */
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DualDomainRouting;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace BlacklightIIBridge.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class BlacklightBridgeStreamsBuilder :
        StreamsBuilder
    {
        /// <summary>
        /// The base receives the host environment from the container together with the single
        /// protocols instance.
        /// </summary>
        [ImportingConstructor]
        private BlacklightBridgeStreamsBuilder(ISpecifiesLocalHostEnvironment localHostEnvironment)
            : base(localHostEnvironment, BlacklightBridgeProtocols.Instance)
        {
        }


    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesStaticStreams))]
    internal sealed class BlacklightIIBridgeStaticStreamsProvider : StaticStreamsProvider
    {
        [ImportingConstructor]
        private BlacklightIIBridgeStaticStreamsProvider(BlacklightBridgeStreamsBuilder streamsBuilder, IProvidesBlacklightBridgeDualDomainDevices devices)
            : base(PRIRORA.BlacklightIIBridge.Driver.DeviceClassification.Instance, streamsBuilder, devices)
        {
        }

        /// <summary>
        /// The base calls this for each device, and the result throws ArgumentException when the
        /// driver has no host domain.
        /// </summary>
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver,
            ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new BlacklightBridgeDeviceTerminalStreamsBuilder(danteDeviceDriver, dualDomainDeviceConfiguration);
        }
    }

    /// <summary>
    /// This provider exports the same IProvidesStaticStreams contract as the Blacklight one, so an
    /// importer of that contract finds two parts.
    /// </summary>
    [Export(typeof(IProvidesStaticStreams))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class XLightBridgeStaticStreamsProvider : StaticStreamsProvider
    {
        [ImportingConstructor]
        private XLightBridgeStaticStreamsProvider(BlacklightBridgeStreamsBuilder streamsBuilder, IProvidesBlacklightBridgeDualDomainDevices devices)
            : base(
                PRIRORA.XLightBridge.Driver.DeviceClassification.Instance, streamsBuilder,
                devices)
        {
        }

        /// <summary>
        /// This is the same as the Blacklight provider; only the classification given to the base
        /// differs.
        /// </summary>
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver,
            ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new BlacklightBridgeDeviceTerminalStreamsBuilder(danteDeviceDriver, dualDomainDeviceConfiguration);
        }
    }
}
