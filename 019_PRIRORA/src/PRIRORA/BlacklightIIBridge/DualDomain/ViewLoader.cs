/*
 * A second shared MEF export under the static streams provider contract, the same in shape as
 * AddinSerializer but registered with the Driver device classification. It reuses the same shared
 * stream builder and configuration provider.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(PRIRORA.TempestDante.IODevice.Routing.Construction.IProvidesStaticStreams))]
    internal sealed class ViewLoader : StaticStreamsProvider
    {
        [ImportingConstructor]
        private ViewLoader(ClientHelper streamsBuilder, IProvidesBlacklightBridgeDualDomainDevices configurationProvider)
           : base(Driver.DeviceClassification.Instance, streamsBuilder, configurationProvider)
        {
        }

        /// <summary>
        /// Creates the same ActivatorEventArgs type as AddinSerializer, so both classifications
        /// take each device's terminal from its host domain with terminal number 1.
        /// </summary>
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver,
                                                                                          ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new ActivatorEventArgs(danteDeviceDriver, dualDomainDeviceConfiguration);
        }
    }
}
