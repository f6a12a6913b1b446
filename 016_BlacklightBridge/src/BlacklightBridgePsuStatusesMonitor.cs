/*
 * Exports one shared PSU-status monitor as a bridge init component, giving its base class the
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
	internal class BlacklightBridgePsuStatusesMonitor : DevicePsuStatusesMonitor< DeviceConfiguration >, IBlacklightBridgeInitComponent
	{
		[ImportingConstructor]
		public BlacklightBridgePsuStatusesMonitor( ConfiguredBlacklightBridgeDetector detector )
			: base( detector, monitorKey ) 
		{ }

		/// <summary>
		/// This is usable in the base call despite its later declaration, since constants are
		/// implicitly static.
		/// </summary>
		private const string monitorKey = "BlacklightBridgeDevicePsuStatus";
	}
}
