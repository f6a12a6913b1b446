/*
 * Defines a pan-depth control for a pan section; its constructor only hands the base type depth
 * legends, a 0 to 100 range, the depth and front-rear parameters and a node tree built from
 * XyPanner.LimitDepth.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
    /// <summary>
    /// A real generic function which represents the depth of a panning section.
    /// </summary>
    internal class AspectAttribute : DirectoryToken
    {
        private static readonly RealValueEventArgs ControlValue = new RealValueEventArgs(100);
        /// <summary>
        /// Also 100; alternateMode picks this instance over ControlValue and is forwarded to the
        /// base as well.
        /// </summary>
        private static readonly RealValueEventArgs AlternateControlValue = new RealValueEventArgs(100);

        public AspectAttribute(string name, AssignerRegularity regularity, int regular, int index,
            PanSection panSection, bool alternateMode = false) : base(
            name, regularity, regular, index, StandardLegends.PanDepthLegends,
            panSection, alternateMode ? AlternateControlValue : ControlValue, 0, 100, DisplayAs.PanDepth,
            PanParameter.Depth, PanParameter.FrontRear,
            new NodeTree(XyPanner.LimitDepth), alternateMode)
        {
        }
    }
}
