/*
 * Shared init component that reuses the generic device IP address monitor over bridge device
 * configurations supplied by the configured-device detector.
 */
using System.ComponentModel.Composition;

using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BridgeDevice;


namespace Blacklight.Bridge
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class BridgeDeviceIpAddressesMonitor : DeviceIpAddressesMonitor<DeviceConfiguration>, IBlacklightBridgeInitComponent
	{
		/// <summary>
		/// Name given to the base monitor, which differs from the PSU status monitor's name.
		/// </summary>
		private const string monitorName = "BlacklightBridgeDeviceIpAddress";


		[ImportingConstructor]
		public BridgeDeviceIpAddressesMonitor(ConfiguredBridgeDeviceDetector configuredDevices)
			: base(configuredDevices, monitorName)
		{
		}
	}
}
