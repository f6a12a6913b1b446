/*
 * Shared MEF init component that runs the base dual-domain device I/O auto-disconnector over the
 * devices the bridge detector reports as configured. It adds no behaviour of its own.
 */
using System.ComponentModel.Composition;

using PRIRORA.DualDomainRouting;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;

using PRIRORA.UtilsLib;


namespace Blacklight.Bridge
{
    [Export(typeof(IBlacklightBridgeInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class BridgeDeviceIoAutoDisconnector :
		DualDomainDeviceIoAutoDisconnector, IBlacklightBridgeInitComponent
	{
		[ImportingConstructor]
		public BridgeDeviceIoAutoDisconnector(ConfiguredBridgeDeviceDetector configuredDevices)
			: base(configuredDevices)
		{
		}
	}
}
