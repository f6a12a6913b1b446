using System.ServiceModel;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.DirectData
{
    /// <summary>
    /// Describes the display scope of network data.
    /// </summary>
    public enum NetworkDisplayScope
    {
        /// <summary>
        /// Data relevant to the local PRIRORA Network is displayed.
        /// </summary>
        Local,

        /// <summary>
        /// Data relevant to the whole system is displayed.
        /// </summary>
        SystemWide,

        /// <summary>
        /// Data relevant only to a device with a specified MAC address is displayed.
        /// </summary>
        MacAddressSpecific
    }
}
