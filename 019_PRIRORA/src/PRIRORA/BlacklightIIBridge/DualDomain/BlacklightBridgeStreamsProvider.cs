/*
 * Exports one shared MEF provider of static streams for Blacklight bridge dual-domain devices. It
 * hands the Blacklight driver's device classification, the component editor and the dual-domain
 * devices provider to the StaticStreamsProvider base. Whenever the base asks for a device's
 * terminal streams builder, it supplies a BridgeTerminalStreamsBuilder.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.UtilsLib;


namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesStaticStreams))]
    sealed class BlacklightBridgeStreamsProvider : StaticStreamsProvider
    {
        [ImportingConstructor]
        BlacklightBridgeStreamsProvider(ComponentEditor streamsBuilder,
                                        IProvidesBlacklightBridgeDualDomainDevices devicesProvider)
            : base(Driver.DeviceClassification.Instance, streamsBuilder, devicesProvider)
        {
        }


        /// <summary>
        /// The builder throws ArgumentException for a driver without a NetHost, and that exception
        /// propagates out of this method.
        /// </summary>
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver,
                                                                                                ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new BridgeTerminalStreamsBuilder(danteDeviceDriver, dualDomainDeviceConfiguration);
        }
    }
}
