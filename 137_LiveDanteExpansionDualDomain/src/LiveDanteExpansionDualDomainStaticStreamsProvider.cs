/*
 * Exported StaticStreamsProvider for Live Dante Expansion devices, built from the device
 * classification singleton, the dual-domain streams builder and the configuration provider. Its
 * one override tells the base how to make a per-device terminal streams builder: a new
 * LiveDanteExpansionDualDomainDeviceTerminalStreamsBuilder for each driver and configuration pair,
 * which throws if the driver has no network host.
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
    internal sealed class LiveDanteExpansionDualDomainStaticStreamsProvider :
        StaticStreamsProvider
    {
        [ImportingConstructor]
        private LiveDanteExpansionDualDomainStaticStreamsProvider(LiveDanteExpansionDualDomainDeviceStreamsBuilder streamsBuilder,
            LiveDanteExpansionDualDomainConfigurationProvider configurationProvider) :
            base(LiveDanteExpansionDeviceClassification.Instance,
                streamsBuilder,
                configurationProvider)
        {
        }

        protected override DeviceTerminalStreamsBuilder
            BuildDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver,
                ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new LiveDanteExpansionDualDomainDeviceTerminalStreamsBuilder(danteDeviceDriver,
                dualDomainDeviceConfiguration);
        }
    }
}
