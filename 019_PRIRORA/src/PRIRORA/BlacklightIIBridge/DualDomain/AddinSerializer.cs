/*
 * This is a shared MEF part, exported under the static streams provider contract. It is composed
 * from the shared stream builder and the dual-domain device configuration provider. The base
 * provider is bound to one device classification and calls back here for a terminal streams
 * builder for each device.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(PRIRORA.TempestDante.IODevice.Routing.Construction.IProvidesStaticStreams))]
    internal sealed class AddinSerializer : StaticStreamsProvider
    {
        [ImportingConstructor]
        private AddinSerializer(ClientHelper streamsBuilder, IProvidesBlacklightBridgeDualDomainDevices configurationProvider)
           : base(XLightBridge.Driver.DeviceClassification.Instance, streamsBuilder, configurationProvider)
        {
        }

        /// <summary>
        /// Each device and its configuration get a new builder, whose terminal comes from that
        /// device's host domain.
        /// </summary>
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver,
                                                                                          ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new ActivatorEventArgs(danteDeviceDriver, dualDomainDeviceConfiguration);
        }
    }
}
