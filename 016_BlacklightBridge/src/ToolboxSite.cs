/*
 * Monitors the IP addresses of the configured bridge devices by passing the bridge device detector
 * and a fixed name to the shared DeviceIpAddressesMonitor base, which carries all of the
 * behaviour.
 */
namespace Blacklight.Bridge
{
    using System.ComponentModel.Composition;
    using PRIRORA.BridgeDevice;
    using PRIRORA.BlacklightIIBridge.Driver;
    using PRIRORA.Blacklight.Bridge.Config;

    /// <summary>
    /// Allows for Configuration of the bridge devices Ip Address.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class ToolboxSite : DeviceIpAddressesMonitor<DeviceConfiguration>, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Fixed name given to the base monitor alongside the detector; OptionsEditor uses a
        /// matching name for power supply status.
        /// </summary>
        private const string queryPosition = "BlacklightBridgeDeviceIpAddress";

        /// <summary>
        /// MEF calls this constructor, and the shared creation policy gives one instance per
        /// container.
        /// </summary>
        [ImportingConstructor]
        public ToolboxSite(
            ConfiguredBridgeDeviceDetector outputCollection)
            : base(
                outputCollection,
                queryPosition)
        {
        }
    }
}
