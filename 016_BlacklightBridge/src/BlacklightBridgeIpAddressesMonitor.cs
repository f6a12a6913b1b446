/*
 * Exports one shared IP-address monitor as a bridge init component, giving its base class the
 * configured-bridge detector and a fixed monitor key.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BridgeDevice;
using PRIRORA.DualDomainRouting;

namespace Blacklight.Bridge
{
	[PartCreationPolicy( CreationPolicy.Shared )]
	[Export( typeof( IBlacklightBridgeInitComponent ) )]
	internal class BlacklightBridgeIpAddressesMonitor : DeviceIpAddressesMonitor< DeviceConfiguration >, IBlacklightBridgeInitComponent
	{
		[ImportingConstructor]
		public BlacklightBridgeIpAddressesMonitor( ConfiguredBlacklightBridgeDetector detector )
			: base( detector, monitorKey ) 
		{ }

		/// <summary>
		/// This is usable in the base constructor call because a const is implicitly static.
		/// </summary>
		private const string monitorKey = "BlacklightBridgeDeviceIpAddress";
	}
}
