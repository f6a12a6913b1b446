/*
 * Exports one shared Bridge device-type handler through MEF; all port configuration comes from the
 * base class, and this type only supplies its device type and MADI label.
 */
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.Blacklight.Bridge
{
    /// <summary>
    /// Suplies the <see cref="BlacklightDeviceType"/> handler for Bridge devices.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHandlesBlacklightDeviceType))]
    public class BlacklightBridgeBlacklightDeviceTypeHandler : BridgeBlacklightDeviceTypeHandler
    {
        /// <summary>
        /// Set as each primary MADI port's label within the host during port configuration.
        /// </summary>
        public override string MadiPortLabel
        {
            get { return "BLII Bridge"; }
        }

        public override BlacklightDeviceType HandledDeviceType
        {
            get { return BlacklightDeviceType.BlacklightBridge; }
        }
    }
}
