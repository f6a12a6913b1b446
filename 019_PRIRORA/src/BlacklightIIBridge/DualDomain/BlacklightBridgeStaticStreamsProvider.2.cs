/*
 * Exported to MEF as the single shared IProvidesStaticStreams, this provider hands the
 * classification, the Blacklight bridge streams builder and the dual-domain devices to the
 * StaticStreamsProvider base, and supplies a per-device terminal streams builder through its
 * override.
 */
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using System.ComponentModel.Composition;

namespace BlacklightIIBridge.DualDomain;

/// <summary>
///     <see cref="StaticStreamsProvider" />
/// </summary>
[Export( typeof( IProvidesStaticStreams ) )]
[PartCreationPolicy( CreationPolicy.Shared )]
internal sealed class BlacklightBridgeStaticStreamsProvider : StaticStreamsProvider
{
    /// <summary>
    /// MEF builds this through the private constructor, importing all three parts.
    /// </summary>
    [ImportingConstructor]
    private BlacklightBridgeStaticStreamsProvider(
        DeviceClassification deviceClassification,
        BlacklightBridgeStreamsBuilder streamsBuilder,
        IProvidesBlacklightBridgeDualDomainDevices dualDomainDevices
        )
        : base( deviceClassification, streamsBuilder, dualDomainDevices )
    {
    }

    protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(
        DanteDeviceDriver danteDeviceDriver,
        ISpecifiesDualDomainChannelsConfiguration dualDomainChannelsConfiguration
        )
    {
        // The returned builder's constructor throws ArgumentException when the driver is null or
        // has no Host domain.
        return new BlacklightBridgeDeviceTerminalStreamsBuilder( danteDeviceDriver, dualDomainChannelsConfiguration );
    }
}
