/*
 * Provides static streams for LDE devices. It configures StaticStreamsProvider with the LDE device
 * classification, the shared LdeStreamsBuilder and the options converter. Its single override
 * makes the base create an LdeDeviceTerminalStreamsBuilder for each device, which fixes that
 * device's MADI terminal.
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
            ComponentOptionsDriveConverter configuredLiveDanteExpansionIoSpecifier)
            : base(
                LiveDanteExpansionDeviceClassification.Instance,
                streamsBuilder,
                configuredLiveDanteExpansionIoSpecifier)
        {
        }

        /// <summary>
        /// Throws ArgumentException, through the LDE builder, if the driver has no NetHost.
        /// </summary>
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new LdeDeviceTerminalStreamsBuilder(danteDeviceDriver, dualDomainDeviceConfiguration);
        }
    }
}
