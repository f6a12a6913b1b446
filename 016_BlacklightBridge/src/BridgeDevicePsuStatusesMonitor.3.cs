/*
 * Shared init component that reuses the generic PSU status monitor over bridge device
 * configurations supplied by the configured-device detector, under its own monitor name. All
 * monitoring logic lives in the base class.
 */
using System.ComponentModel.Composition;

using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BridgeDevice;

using PRIRORA.DualDomainRouting;


namespace Blacklight.Bridge
{
    [Export(typeof(IBlacklightBridgeInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class BridgeDevicePsuStatusesMonitor : DevicePsuStatusesMonitor<DeviceConfiguration>, IBlacklightBridgeInitComponent
	{
		private const string monitorName = "BlacklightBridgeDevicePsuStatus";


		[ImportingConstructor]
		public BridgeDevicePsuStatusesMonitor(ConfiguredBridgeDeviceDetector configuredDevices)
			: base(configuredDevices, monitorName)
		{
		}
	}
}
