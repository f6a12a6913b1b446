/*
 * Configures a limitable pan function for depth, from 0 to 100. Each requested value goes through
 * XyPanner.LimitDepth with the current FrontRear value. With autoAdjustToMax the fixed-value flag
 * is set, so the function keeps its starting value of 100 and its assigner input reads invalid.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    class PanDepthFunction : PanLimitableFunction
    {
        private static readonly RealValueEventArgs s_initVal = RealValueEventArgs.GetRealValueEventArgs(100);
        private static readonly RealValueEventArgs s_targetMaxVal = RealValueEventArgs.GetRealValueEventArgs(100);

        public PanDepthFunction(string name, AssignerRegularity regularity, int regular, int index, PanSection panSection, bool autoAdjustToMax = false)
            : base(name, regularity, regular, index, StandardLegends.PanDepthLegends, panSection, autoAdjustToMax ? s_targetMaxVal : s_initVal, 0, 100,
                             DisplayAs.DisplayAsPanDepth, PanParameter.Depth, PanParameter.FrontRear, XyPanner.LimitDepth, autoAdjustToMax)
        {
        }
    }
}
