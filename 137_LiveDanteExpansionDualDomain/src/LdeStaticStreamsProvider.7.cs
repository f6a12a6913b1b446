/*
 * Specializes StaticStreamsProvider for devices classified as LDE, using the LDE streams builder
 * and the current configuration provider, and creates an LDE terminal streams builder for each
 * driver and configuration.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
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
        private LdeStaticStreamsProvider(LdeStreamsBuilder streamsBuilder, LdeCurrentConfigurationProvider configurationProvider)
            : base(LiveDanteExpansionDeviceClassification.Instance, streamsBuilder, configurationProvider)
        {
        }

        /// <summary>
        /// Creates a new builder on each call; its constructor throws ArgumentException when the
        /// driver has no network host.
        /// </summary>
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new LdeDeviceTerminalStreamsBuilder(danteDeviceDriver, dualDomainDeviceConfiguration);
        }
    }
}
