/*
 * Configures a limitable pan function for height, from 0 to 100. Each requested value goes through
 * XyPanner.LimitHeight with the current BottomTop value. With autoAdjustToMax the fixed-value flag
 * is set, so the function keeps its starting value of 100 and its assigner input reads invalid.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    class PanHeightFunction : PanLimitableFunction
    {
        private static readonly RealValueEventArgs s_initVal = RealValueEventArgs.GetRealValueEventArgs(100);
        private static readonly RealValueEventArgs s_targetMaxVal = RealValueEventArgs.GetRealValueEventArgs(100);

        public PanHeightFunction(string name, AssignerRegularity regularity, int regular, int index, PanSection panSection, bool autoAdjustToMax = false)
            : base(name, regularity, regular, index, StandardLegends.PanHeightLegends, panSection, autoAdjustToMax ? s_targetMaxVal : s_initVal, 0, 100,
                             DisplayAs.DisplayAsPanHeight, PanParameter.Height, PanParameter.BottomTop, XyPanner.LimitHeight, autoAdjustToMax)
        {
        }
    }
}
