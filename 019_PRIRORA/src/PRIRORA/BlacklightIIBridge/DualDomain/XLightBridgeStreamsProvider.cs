/*
 * Publishes the static dual-domain streams of Blacklight XB devices as a single shared MEF part
 * under IProvidesStaticStreams. Its base receives the XLight bridge classification, the shared
 * BridgeStreamsBuilder and the bridge dual-domain device source. Through the override, it returns
 * the same bridge terminal builder for each driver and configuration.
 */
using System.ComponentModel.Composition;

using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.XLightBridge.Driver;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    /// <summary>
    /// A device provider of dual domain Blacklight XB device streams.
    /// </summary>
    [Export (typeof (IProvidesStaticStreams))]
    [PartCreationPolicy (CreationPolicy.Shared)]
    internal sealed class XLightBridgeStreamsProvider
        : StaticStreamsProvider
    {
        /// <summary>
        /// MEF injects the shared builder and device source; the private constructor limits
        /// creation to composition.
        /// </summary>
        [ImportingConstructor]
        XLightBridgeStreamsProvider (BridgeStreamsBuilder streamsBuilder, IProvidesBlacklightBridgeDualDomainDevices devices)
            : base (PRIRORA.XLightBridge.Driver.DeviceClassification.Instance, streamsBuilder, devices)
        {
            ;  // No op
        }


        /// <summary>
        /// XB devices reuse the bridge terminal layout, with the host terminal on stream index 1.
        /// </summary>
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder 
            (DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
                => new BridgeTerminalStreamsBuilder (danteDeviceDriver, dualDomainDeviceConfiguration);
    }
}
