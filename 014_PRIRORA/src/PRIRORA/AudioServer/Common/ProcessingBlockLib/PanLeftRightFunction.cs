/*
 * Configures a limiting pan function for left/right position, from -1 to 1 and starting at 0. It
 * names Width as the limitable function that is refreshed after each value applied while this
 * function is enabled.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    class PanLeftRightFunction : PanLimitingFunction
    {
        private static readonly RealValueEventArgs s_initVal = RealValueEventArgs.GetRealValueEventArgs(0);

        public PanLeftRightFunction(string name, AssignerRegularity regularity, int regular, int index, PanSection panSection)
            : base(name, regularity, regular, index, StandardLegends.PanLeftRightLegends, panSection, s_initVal, -1, 1, DisplayAs.DisplayAsPanLeftRight, PanParameter.LeftRight, PanParameter.Width)
        {
        }
    }
}
