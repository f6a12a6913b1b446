/*
 * Registers through MEF a single shared provider of static dual-domain streams. It hands the
 * imported Blacklight II Bridge streams builder, the devices provider and the device
 * classification to the base class. When the base class asks, it supplies a terminal streams
 * builder for a device.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain;

namespace BlacklightIIBridge.DualDomain
{
	/// <summary>
	/// Aggregates instances of BlacklightIIBridgeStreamsBuilder.
	/// </summary>
	[Export( typeof( IProvidesStaticStreams ) )]
	[PartCreationPolicy( CreationPolicy.Shared )]
	internal sealed class BlacklightIIBridgeStaticStreamsProvider : StaticStreamsProvider
	{
		[ImportingConstructor]
		private BlacklightIIBridgeStaticStreamsProvider( BlacklightIIBridgeStreamsBuilder streamsBuilder, IProvidesBlacklightBridgeDualDomainDevices devicesProvider )
		: base( DeviceClassification.Instance, streamsBuilder, devicesProvider )
		{
		}

		/// <summary>
		/// A driver with no host domain makes the new builder throw an ArgumentException.
		/// </summary>
		protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(
			DanteDeviceDriver danteDeviceDriver,
			ISpecifiesDualDomainDevice dualDomainDeviceConfiguration )
		{
			return new BlacklightIIBridgeTerminalStreamsBuilder( danteDeviceDriver, dualDomainDeviceConfiguration );
		}
	}
}
