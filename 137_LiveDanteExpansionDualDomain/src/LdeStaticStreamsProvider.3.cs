/*
 * Exports the shared static streams provider for Live Dante Expansion devices, passing the device
 * classification, LdeStreamsBuilder and the current configuration provider to the base class. Its
 * only addition is creating an LdeDeviceTerminalStreamsBuilder for each driver and configuration
 * the base class asks for, which throws if the driver has no host domain.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesStaticStreams))]
    internal sealed class LdeStaticStreamsProvider : StaticStreamsProvider
    {
        [ImportingConstructor]
        private LdeStaticStreamsProvider(LdeStreamsBuilder streamsBuilder,
                                   LdeCurrentConfigurationProvider configurationProvider)
            : base(LiveDanteExpansionDeviceClassification.Instance, streamsBuilder, configurationProvider)
        {
        }

        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(
            DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new LdeDeviceTerminalStreamsBuilder(danteDeviceDriver, dualDomainDeviceConfiguration);
        }
    }
}
