/*
 * Supplies the de-esser transfer-function view model with three labelled real-value children:
 * threshold, ratio and knee, with no make-up control. As in the compressor variant, the
 * constructor hands each child's Real control to the base graph before refreshing validity and
 * colour. LoadInScope loads the children and binds the three names in the caller's scope.
 */
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Windows;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner.Dynamics;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
    public class SsDynamicsSectionDeEsserTransferFunctionViewModel : DynamicsSectionDeEsserTransferFunctionViewModel
    {
        public SsDynamicsSectionDeEsserTransferFunctionViewModel() : base(179)
        {
            AddChildren(Threshold = new RealAndLabelViewModel(), Ratio = new RealAndLabelViewModel(), Knee = new RealAndLabelViewModel());

            // These assignments must precede the update calls, which read the graph inputs.
            ThresholdRealVm = Threshold.Real;
            RatioRealVm = Ratio.Real;
            KneeRealVm = Knee.Real;

            UpdateGraphOutputValidity();
            UpdateGraphColour();
        }

        public RealAndLabelViewModel Threshold { get; private set; }
        public RealAndLabelViewModel Ratio { get; private set; }
        public RealAndLabelViewModel Knee { get; private set; }
        public override void LoadInScope(AssignerScope assignerScope)
        {
            LoadAllScopedChildren(assignerScope);
            // The keys are relative to the caller's scope.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { Threshold, $"Threshold" },
                    { Ratio, $"Ratio" },
                    { Knee, $"Knee" }
                });
        }
    }
}
