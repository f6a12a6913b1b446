/*
 * Provides static streams to MEF consumers through the IProvidesStaticStreams contract, as one
 * shared instance built on StaticStreamsProvider. The constructor passes its three imported parts
 * straight to the base. The only change from the base is which terminal streams builder gets
 * created for a device.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Routing.Construction;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesStaticStreams))]
    internal sealed class FormListRegistryTree : StaticStreamsProvider
    {
        [ImportingConstructor]
        private FormListRegistryTree(
            LiveDanteExpansionDeviceClassification deviceClassification,
            LineSetRegistryTree streamsBuilder,
            PathSettingsRegistryTree dualDomainDevicesProvider)
            : base(deviceClassification, streamsBuilder, dualDomainDevicesProvider)
        {
        }

        /// <summary>
        /// Overrides the base's builder factory. Each call wraps the given driver and dual-domain
        /// channel configuration in a new CommandOptionsRegistryTree, so no builder is shared
        /// between calls.
        /// </summary>
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(
            DanteDeviceDriver danteDeviceDriver,
            ISpecifiesDualDomainChannelsConfiguration dualDomainChannelsConfiguration)
        {
            return new CommandOptionsRegistryTree(danteDeviceDriver, dualDomainChannelsConfiguration);
        }
    }
}
