/*
 * Registers through MEF a second shared static streams provider. It imports the same Blacklight II
 * Bridge streams builder and devices provider. When the base class asks, it creates a
 * BlacklightIIBridgeTerminalStreamsBuilder for a device.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.XLightBridge.Driver;

namespace BlacklightIIBridge.DualDomain
{
	/// <summary>
	/// Exports a <see cref="StaticStreamsProvider"/> instance for its configuration interface.
	/// </summary>
	[Export( typeof( IProvidesStaticStreams ) )]
	[PartCreationPolicy( CreationPolicy.Shared )]
	internal sealed class XLightBridgeStaticStreamsProvider : StaticStreamsProvider
	{
		[ImportingConstructor]
		private XLightBridgeStaticStreamsProvider( BlacklightIIBridgeStreamsBuilder streamsBuilder, IProvidesBlacklightBridgeDualDomainDevices devicesProvider )
		: base( DeviceClassification.Instance, streamsBuilder, devicesProvider )
		{
		}

		protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(
			DanteDeviceDriver danteDeviceDriver,
			ISpecifiesDualDomainDevice dualDomainDeviceConfiguration )
		{
			// A driver with no host domain makes this constructor throw an ArgumentException.
			return new BlacklightIIBridgeTerminalStreamsBuilder( danteDeviceDriver, dualDomainDeviceConfiguration );
		}
	}
}
