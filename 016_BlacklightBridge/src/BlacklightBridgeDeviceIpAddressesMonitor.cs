/*
 * Exports a shared init component that specialises the IP-address monitor base for
 * DeviceConfiguration, giving it the configured bridge device detector and a fixed monitor name;
 * it adds no members beyond that.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BridgeDevice;

namespace Blacklight.Bridge
{
  [Export(typeof(IBlacklightBridgeInitComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal class BlacklightBridgeDeviceIpAddressesMonitor : DeviceIpAddressesMonitor<DeviceConfiguration>, IBlacklightBridgeInitComponent
  {
    /// <summary>
    /// Handed to the base constructor together with the detector as this monitor's name.
    /// </summary>
    private const string MonitorName = "BlacklightBridgeDeviceIpAddress";

    [ImportingConstructor]
    public BlacklightBridgeDeviceIpAddressesMonitor(ConfiguredBridgeDeviceDetector deviceDetector) : base(deviceDetector, MonitorName) { }
  }
}
