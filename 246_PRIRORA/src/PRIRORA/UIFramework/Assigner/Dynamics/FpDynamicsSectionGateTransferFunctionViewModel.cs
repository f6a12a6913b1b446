using System.Collections.Generic;

namespace PRIRORA.UIFramework.Assigner.Dynamics
{
    /// <summary>
    /// Gate transfer graph of the small screen's live dynamics section: threshold, depth, knee and
    /// ratio are plain real controls and the invert mode a switch, bound under the caller's scope.
    /// </summary>
    public class FpDynamicsSectionGateTransferFunctionViewModel : DynamicsSectionGateTransferFunctionViewModel
    {
        public FpDynamicsSectionGateTransferFunctionViewModel() : base(179)
        {
            AddChildren(Threshold = new RealAssignerControlViewModel(), Depth = new RealAssignerControlViewModel(),
                        Knee = new RealAssignerControlViewModel(), Ratio = new RealAssignerControlViewModel(),
                        InvertMode = new LedSwitchAssignerControlViewModel());
            ThresholdRealVm = Threshold;
            DepthRealVm = Depth;
            KneeRealVm = Knee;
            RatioRealVm = Ratio;
            InvertModeSwitchVm = InvertMode;

            UpdateGraphOutputValidity();
            UpdateGraphColour();
        }

        public RealAssignerControlViewModel Threshold { get; private set; }
        public RealAssignerControlViewModel Depth { get; private set; }
        public RealAssignerControlViewModel Knee { get; private set; }
        public RealAssignerControlViewModel Ratio { get; private set; }
        public LedSwitchAssignerControlViewModel InvertMode { get; private set; }

        public override void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { Threshold, "Threshold" },
                    { Depth, "Depth" },
                    { Knee, "Knee" },
                    { Ratio, "Ratio" },
                    { InvertMode, "InvertMode" }
                });
        }
    }
}
