using System;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using Terminal = PRIRORA.SolraLor.Connections.Terminal;

namespace BlacklightIIBridge.DualDomain;

/// <summary>
///     Provides the outgoing streams from the device's Host domain.
/// </summary>
internal sealed class BlacklightBridgeDeviceTerminalStreamsBuilder : DeviceTerminalStreamsBuilder
{
    /// <summary>
    ///     The terminal number used on the Host domain.
    /// </summary>
    private const short hostTerminalNumber = 1;

    /// <summary>
    ///     Initializes a new instance of the <see cref="BlacklightBridgeDeviceTerminalStreamsBuilder" /> class.
    /// </summary>
    /// <param name="danteDeviceDriver">
    ///     The <see cref="DanteDeviceDriver" /> from which to provide outgoing stream registrations.
    /// </param>
    /// <param name="dualDomainChannelsConfiguration">
    ///     The <see cref="ISpecifiesDualDomainChannelsConfiguration" /> describing the Dual-domain channels.
    /// </param>
    public BlacklightBridgeDeviceTerminalStreamsBuilder(
        DanteDeviceDriver danteDeviceDriver,
        ISpecifiesDualDomainChannelsConfiguration dualDomainChannelsConfiguration
    )
        : base( danteDeviceDriver, CreateHostTerminal( danteDeviceDriver ), dualDomainChannelsConfiguration )
    {
    }

    /// <summary>
    ///     Creates the <see cref="Terminal" /> for the Host domain.
    /// </summary>
    /// <param name="danteDeviceDriver">The device to query.</param>
    /// <returns>
    ///     The <see cref="Terminal" /> for the device's Host domain.
    /// </returns>
    private static Terminal CreateHostTerminal( DanteDeviceDriver danteDeviceDriver )
    {
        // Runs inside the base-constructor call, so a null driver and a driver without a Host
        // domain both fail before the base class sees them, with an ArgumentException naming
        // danteDeviceDriver.
        if ( danteDeviceDriver?.NetHost is not { } host )
            throw new ArgumentException( "Device has no Host domain", nameof( danteDeviceDriver ) );

        // The Host domain's host ID is the streams' end point, and every device of this type uses
        // terminal number 1.
        return new Terminal( host.Address.HostID, hostTerminalNumber );
    }
}
