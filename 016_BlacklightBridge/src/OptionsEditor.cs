/*
 * Watches the power supply statuses of the configured bridge devices by handing the bridge device
 * detector and a fixed name to the shared DevicePsuStatusesMonitor base, which does all the work.
 */
namespace Blacklight.Bridge
{
    using System.ComponentModel.Composition;
    using PRIRORA.BridgeDevice;
    using PRIRORA.BlacklightIIBridge.Driver;
    using PRIRORA.Blacklight.Bridge.Config;

    /// <summary>
    /// Monitors the bridge devices PSU statuses.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class OptionsEditor : DevicePsuStatusesMonitor<DeviceConfiguration>, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Fixed name passed to the base monitor along with the detector; ToolboxSite passes a
        /// different name of the same form.
        /// </summary>
        private const string queryPosition = "BlacklightBridgeDevicePsuStatus";

        /// <summary>
        /// MEF calls this constructor, and the shared creation policy gives one instance per
        /// container.
        /// </summary>
        [ImportingConstructor]
        public OptionsEditor(
            ConfiguredBridgeDeviceDetector outputCollection)
            : base(
                outputCollection,
                queryPosition)
        {
        }
    }
}
