using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    /// <summary>
    /// This function governs options for the tiles.
    /// </summary>
    class ActivatorOptionsActivityService : AssignerFunction
    {
        /// <summary>
        /// Create a ActivatorOptionsActivityService.
        /// </summary>
        public ActivatorOptionsActivityService(string categoryHeader, AssignerRegularity containerInstance, int logCount, int versionAvailable)
            : base(categoryHeader, containerInstance, logCount, versionAvailable, DisplayAs.OptionWithString,
                null, InputValidity.Remote, OutputValidity.Both, DisplayUnits.None, LedColourType.Default, true)
        {
        }
    }
}
