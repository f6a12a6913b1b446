/*
 * Publishes the static dual-domain streams of Blacklight IIB devices as a single shared MEF part
 * under IProvidesStaticStreams. The base StaticStreamsProvider is given three things: the IIB
 * device classification, the shared BridgeStreamsBuilder and the source of bridge dual-domain
 * devices. Through the override, the provider returns a BridgeTerminalStreamsBuilder for a driver
 * and its dual-domain configuration.
 */
using System.ComponentModel.Composition;

using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;


namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    /// <summary>
    /// A device provider of dual domain Blacklight IIB device streams.
    /// </summary>
    [Export (typeof (IProvidesStaticStreams))]
    [PartCreationPolicy (CreationPolicy.Shared)]
    internal sealed class BlacklightIIBridgeStreamsProvider
        : StaticStreamsProvider
    {
        /// <summary>
        /// MEF injects the shared streams builder and device source here; the constructor is
        /// private, so only composition creates the provider.
        /// </summary>
        [ImportingConstructor]
        BlacklightIIBridgeStreamsProvider (BridgeStreamsBuilder streamsBuilder, IProvidesBlacklightBridgeDualDomainDevices devices)
            : base (BlacklightIIBridge.Driver.DeviceClassification.Instance, streamsBuilder, devices)
        {
            ;  // No op
        }

        /// <summary>
        /// Builds the per-device terminal description; the XLight provider returns the same type,
        /// so the two providers differ only in the classification passed to the base.
        /// </summary>
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder 
            (DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
                => new BridgeTerminalStreamsBuilder (danteDeviceDriver, dualDomainDeviceConfiguration);
    }
}
