using System.Collections.Generic;

namespace PRIRORA.UIFramework.Assigner.Dynamics
{
    /// <summary>
    /// Compressor transfer graph of the small screen's live dynamics section: threshold, ratio,
    /// knee and make-up are plain real controls, bound under the caller's scope.
    /// </summary>
    public class FpDynamicsSectionCompTransferFunctionViewModel : DynamicsSectionCompTransferFunctionViewModel
    {
        public FpDynamicsSectionCompTransferFunctionViewModel() : base(179)
        {
            AddChildren(Threshold = new RealAssignerControlViewModel(), Ratio = new RealAssignerControlViewModel(),
                        Knee = new RealAssignerControlViewModel(), MakeUp = new RealAssignerControlViewModel());
            ThresholdRealVm = Threshold;
            RatioRealVm = Ratio;
            KneeRealVm = Knee;
            MakeUpRealVm = MakeUp;

            UpdateGraphOutputValidity();
            UpdateGraphColour();
        }

        public RealAssignerControlViewModel Threshold { get; private set; }
        public RealAssignerControlViewModel Ratio { get; private set; }
        public RealAssignerControlViewModel Knee { get; private set; }
        public RealAssignerControlViewModel MakeUp { get; private set; }

        public override void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { Threshold, "Threshold" },
                    { Ratio, "Ratio" },
                    { Knee, "Knee" },
                    { MakeUp, "MakeUp" },
                });
        }
    }
}
