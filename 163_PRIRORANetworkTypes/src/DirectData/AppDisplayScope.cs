using System.ServiceModel;
using PRIRORA.NetworkTypes.IODevice;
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
