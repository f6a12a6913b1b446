/*
 * Reuses the generic device config reapplier for the bridge by passing in the bridge configuration
 * manager, node builder and driver lookup, and adds no behavior of its own.
 */
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.TempestDante.IODevice;

namespace Blacklight.Bridge;

internal class BridgeConfigReapplier : DeviceConfigReapplier
{
	public BridgeConfigReapplier(
		BlacklightBridgeConfigurationManager configurationManager,
		StreamingNodeBuilder streamingNodeBuilder,
		DeviceDriverLookup deviceDriverLookup) : base(
					    configurationManager,
					    streamingNodeBuilder,
					    deviceDriverLookup)
	{
	}
}
