/*
 * Configures an AssistantOptions pan control for the front/rear and depth parameters, with
 * front/rear legends and a 0.0 to 1.0 range shown to two decimal places.
 */
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// A pan function controlling the front/rear position, from 0 to 1, together with depth.
    /// </summary>
    internal class PageHelper : AssistantOptions
    {
        public PageHelper(string name, PRIRORA.NetworkTypes.AssignerRegularity regularity, int device, int index, DriveCollection cell)
            : base(name, regularity, device, index, StandardLegends.PanFrontRearLegends, cell, keywordsCache, 0.0, 1.0, DisplayAs.DoublePrecision2, PanParameter.FrontRear, PanParameter.Depth)
        { }

        /// <summary>
        /// A single 0.0 value shared by every instance; static initialisation runs before the first
        /// constructor uses it.
        /// </summary>
        private static readonly RealValueEventArgs keywordsCache = new RealValueEventArgs(0.0);
    }
}
