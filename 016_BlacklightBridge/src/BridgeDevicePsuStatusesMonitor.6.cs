/*
 * Monitors PSU statuses of configured bridge devices by reusing the generic monitor over
 * DeviceConfiguration, supplying the detector and a fixed key.
 */
using System.ComponentModel.Composition;

using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BridgeDevice;

namespace Blacklight.Bridge
{
    [Export(typeof(IBlacklightBridgeInitComponent))]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal class BridgeDevicePsuStatusesMonitor : DevicePsuStatusesMonitor<DeviceConfiguration>, IBlacklightBridgeInitComponent
    {
        [ImportingConstructor]
        public BridgeDevicePsuStatusesMonitor( ConfiguredBridgeDeviceDetector detector )
            : base( detector, PsuStatusKey ) { }

        /// <summary>
        /// Passed unchanged to the base monitor; editing it changes the key the base class works
        /// with.
        /// </summary>
        private const string PsuStatusKey = "BlacklightBridgeDevicePsuStatus";
    }
}
