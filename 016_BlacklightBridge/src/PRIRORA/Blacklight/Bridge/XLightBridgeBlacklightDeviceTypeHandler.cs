/*
 * Exports one shared Xlight Bridge device-type handler through MEF, reusing the base class's port
 * configuration with its own device type and MADI label.
 */
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.Blacklight.Bridge
{
    /// <summary>
    /// Supplies the <see cref="BlacklightDeviceType"/> handler for Xlight Bridge.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHandlesBlacklightDeviceType))]
    public class XLightBridgeBlacklightDeviceTypeHandler : BridgeBlacklightDeviceTypeHandler
    {
        public override string MadiPortLabel
        {
            get { return "XL Bridge"; }
        }

        /// <summary>
        /// Names the device type whose port configuration this handler performs.
        /// </summary>
        public override BlacklightDeviceType HandledDeviceType
        {
            get { return BlacklightDeviceType.XLightBridge; }
        }
    }
}
