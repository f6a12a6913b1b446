/*
 * A static streams provider for LDE devices, wired to the device classification singleton, the
 * shared streams builder and the current configuration provider. Its one override makes each
 * per-device builder an LdeDeviceTerminalStreamsBuilder.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesStaticStreams))]
    sealed class LdeStaticStreamsProvider : StaticStreamsProvider
    {
        [ImportingConstructor]
        LdeStaticStreamsProvider(LdeStreamsBuilder streamsBuilder, LdeCurrentConfigurationProvider configurationProvider)
            : base(LiveDanteExpansionDeviceClassification.Instance, streamsBuilder, configurationProvider)
        {
        }

        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver,
            ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            // Because of this builder, the MADI terminal comes from the driver's host ID, and a
            // driver without a network host makes the call throw ArgumentException.
            return new LdeDeviceTerminalStreamsBuilder(danteDeviceDriver, dualDomainDeviceConfiguration);
        }
    }
}
