/*
 * Builds the terminal streams builder for one bridge device, whose terminal combines the driver's
 * host ID with a fixed terminal index.
 */
using System;

using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace BlacklightIIBridge.DualDomain
{
	/// <summary>
	/// Device terminal streams builder.
	/// </summary>
	internal sealed class BlacklightIIBridgeTerminalStreamsBuilder : DeviceTerminalStreamsBuilder
	{
		/// <summary>
		/// Every terminal built here uses index 1, so terminals differ only by host ID.
		/// </summary>
		private const short terminalIndex = 1;

		/// <summary>
		/// Initializes a new instance of the <see cref="BlacklightIIBridgeTerminalStreamsBuilder"/> class.
		/// </summary>
		/// <param name="danteDeviceDriver">The danteDeviceDriver.</param>
		/// <param name="dualDomainDeviceConfiguration">The dualDomainDeviceConfiguration.</param>
		public BlacklightIIBridgeTerminalStreamsBuilder( DanteDeviceDriver danteDeviceDriver , ISpecifiesDualDomainDevice dualDomainDeviceConfiguration )
		: base( danteDeviceDriver , CreateTerminal( danteDeviceDriver ) , dualDomainDeviceConfiguration )
		{
			// This check runs only after the base constructor has already received the
			// configuration.
			PriroraAssert.Assert( dualDomainDeviceConfiguration != null );
		}

		private static Terminal CreateTerminal( DanteDeviceDriver danteDeviceDriver )
		{
			// A null driver and a driver without a host both give null here, so both reach the
			// exception below while the base constructor arguments are still being evaluated.
			var h = danteDeviceDriver?.NetHost;

			if( h == null )
			{
				throw new ArgumentException( "Device has no Host domain" , nameof( danteDeviceDriver ) );
			}

			return new Terminal( h.Address.HostID , terminalIndex );
		}
	}
}
