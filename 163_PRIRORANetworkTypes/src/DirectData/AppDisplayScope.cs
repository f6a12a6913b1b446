using System.ServiceModel;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Roles;
using PRIRORA.NetworkTypes.ExtensionMethods;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.DirectData
{
    /// <summary>
    /// Describes the display scope of application data.
    /// </summary>
    public enum AppDisplayScope
    {
        /// <summary>
        /// Includes all data.
        /// </summary>
        All,

        /// <summary>
        /// Includes data appropriate to the front panel only.
        /// </summary>
        FrontPanelOnly
    }
}
