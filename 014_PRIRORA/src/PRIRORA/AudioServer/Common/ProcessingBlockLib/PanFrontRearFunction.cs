/*
 * Configures a limiting pan function for front/rear position, from 0 to 1 and starting at 0, which
 * refreshes the Depth function after applied values. Unlike the bottom/top and left/right
 * functions, its knob uses top-down vertical travel.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    class PanFrontRearFunction : PanLimitingFunction
    {
        private static readonly RealValueEventArgs s_initVal = RealValueEventArgs.GetRealValueEventArgs(0);

        public PanFrontRearFunction(string name, AssignerRegularity regularity, int regular, int index, PanSection panSection)
            : base(name, regularity, regular, index, StandardLegends.PanFrontRearLegends, panSection, s_initVal, 0, 1, DisplayAs.DisplayAsPanFrontRear, PanParameter.FrontRear, PanParameter.Depth, topDownVerticalTravel: true)
        {
        }
    }
}
