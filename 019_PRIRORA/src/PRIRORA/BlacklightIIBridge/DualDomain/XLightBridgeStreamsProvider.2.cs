/*
 * Exports one shared MEF provider of static streams for XLight bridge devices, passing the XLight
 * driver's device classification to the StaticStreamsProvider base. It takes the same Blacklight
 * dual-domain devices provider and component editor as the Blacklight provider.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.DualDomainRouting;
using PRIRORA.UtilsLib;
using PRIRORA.XLightBridge.Driver;


namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesStaticStreams))]
    sealed class XLightBridgeStreamsProvider : StaticStreamsProvider
    {
        [ImportingConstructor]
        XLightBridgeStreamsProvider(ComponentEditor streamsBuilder,
                                    IProvidesBlacklightBridgeDualDomainDevices devicesProvider)
            : base(DeviceClassification.Instance, streamsBuilder, devicesProvider)
        {
        }


        /// <summary>
        /// Returns the same builder type as the Blacklight provider, so the two providers differ in
        /// the classification they pass to the base.
        /// </summary>
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver,
                                                                                                ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new BridgeTerminalStreamsBuilder(danteDeviceDriver, dualDomainDeviceConfiguration);
        }
    }
}
