/*
 * Provides static streams for LDE devices. It configures the base StaticStreamsProvider with the
 * LDE device classification, the shared LDE streams builder and the current configuration
 * provider. For each Dante driver and configuration the base asks about, it returns an
 * LdeDeviceTerminalStreamsBuilder, which throws if the driver has no host.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace LiveDanteExpansion.DualDomain
{
    [Export(typeof(IProvidesStaticStreams))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LdeStaticStreamsProvider : StaticStreamsProvider
    {
        [ImportingConstructor]
        private LdeStaticStreamsProvider(
            LdeStreamsBuilder streamsBuilder,
            LdeCurrentConfigurationProvider configurationProvider)
            : base(LiveDanteExpansionDeviceClassification.Instance,
                streamsBuilder,
                configurationProvider)
        {
        }

        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(
            DanteDeviceDriver danteDeviceDriver,
            ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new LdeDeviceTerminalStreamsBuilder(danteDeviceDriver, dualDomainDeviceConfiguration);
        }
    }
}
