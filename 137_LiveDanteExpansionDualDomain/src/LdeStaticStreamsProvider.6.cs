/*
 * Supplies static streams for LDE devices by passing the LDE device classification, the imported
 * streams builder and the LDE configuration provider to the generic static-streams provider. For
 * each device, the override returns an LDE terminal streams builder whose terminal is the MADI
 * terminal derived from the driver's host ID.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Routing.Construction;

    /// <summary>
    /// <see cref="StaticStreamsProvider"/> for LDE networked device streams.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesStaticStreams))]
    internal sealed class LdeStaticStreamsProvider : StaticStreamsProvider
    {
        [ImportingConstructor]
        private LdeStaticStreamsProvider(BookmarkEditorConditionSet streamsBuilder, LdeConfigurationProvider devicesProvider)
            : base(LiveDanteExpansionDeviceClassification.Instance, streamsBuilder, devicesProvider)
        {
            // Nothing to do.
        }

        /// <summary>
        /// Creating the LDE builder throws ArgumentException when the driver has no host domain,
        /// because the MADI terminal is built from that host's ID.
        /// </summary>
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
            => new LdeDeviceTerminalStreamsBuilder(danteDeviceDriver, dualDomainDeviceConfiguration);
    }
}
