/*
 * Registers with MEF one shared bridge init component that hands the detected bridge configuration
 * and a fixed info point name to the generic IP address monitor base, which does all the work.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BridgeDevice;

namespace Blacklight.Bridge
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class OutlineInfo : DeviceIpAddressesMonitor<DeviceConfiguration>, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// The name handed to the base monitor; renaming it changes what the base receives.
        /// </summary>
        private const string IpAddressesInfoPointName = "BlacklightBridgeDeviceIpAddress";

        [ImportingConstructor]
        public OutlineInfo(ConfiguredBlacklightBridgeDetector config)
            : base(config, IpAddressesInfoPointName)
        {
        }
    }
}
