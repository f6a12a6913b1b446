/*
 * Exports one shared auto-disconnector as a bridge init component, handing the injected
 * configured-bridge detector to its base class.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;

namespace Blacklight.Bridge
{
	/// <summary>
	/// Shared creation makes MEF give every importer this one instance.
	/// </summary>
	[PartCreationPolicy( CreationPolicy.Shared )]
	[Export( typeof( IBlacklightBridgeInitComponent ) )]
	internal class BlacklightBridgeAutoDisconnector : DualDomainDeviceIOAutoDisconnector, IBlacklightBridgeInitComponent
	{
		[ImportingConstructor]
		public BlacklightBridgeAutoDisconnector( ConfiguredBlacklightBridgeDetector detector )
			: base( detector )
		{
		}
	}
}
