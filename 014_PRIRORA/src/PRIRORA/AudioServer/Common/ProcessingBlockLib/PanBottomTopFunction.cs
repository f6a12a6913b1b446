/*
 * Configures a limiting pan function for bottom/top position, from 0 to 1 and starting at 0. It
 * names Height as the limitable function that PanLimitingFunction refreshes after each applied
 * value.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    class PanBottomTopFunction : PanLimitingFunction
    {
        private static readonly RealValueEventArgs s_initVal = RealValueEventArgs.GetRealValueEventArgs(0);

        public PanBottomTopFunction(string name, AssignerRegularity regularity, int regular, int index, PanSection panSection)
            : base(name, regularity, regular, index, StandardLegends.PanBottomTopLegends, panSection, s_initVal, 0, 1, DisplayAs.DisplayAsPanBottomTop, PanParameter.BottomTop, PanParameter.Height)
        {
        }
    }
}
