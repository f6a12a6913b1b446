/*
 * Exports a shared init component that specialises the PSU-status monitor base for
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
  internal class BlacklightBridgeDevicePsuStatusesMonitor : DevicePsuStatusesMonitor<DeviceConfiguration>, IBlacklightBridgeInitComponent
  {
    /// <summary>
    /// Handed to the base constructor together with the detector as this monitor's name.
    /// </summary>
    private const string MonitorName = "BlacklightBridgeDevicePsuStatus";

    [ImportingConstructor]
    public BlacklightBridgeDevicePsuStatusesMonitor(ConfiguredBridgeDeviceDetector deviceDetector) : base(deviceDetector, MonitorName) { }
  }
}
