/*
 * Supplies the compressor transfer-function view model with four labelled real-value children:
 * threshold, ratio, knee and make-up. The constructor passes each child's Real control to the base
 * graph slots, then refreshes graph validity and colour. LoadInScope loads the children and binds
 * them by name inside whatever scope the caller provides.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Dynamics;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
    public class SsDynamicsSectionCompTransferFunctionViewModel : DynamicsSectionCompTransferFunctionViewModel
    {
        public SsDynamicsSectionCompTransferFunctionViewModel() : base(179)
        {
            AddChildren(Threshold = new RealAndLabelViewModel(),Ratio= new RealAndLabelViewModel(),Knee= new RealAndLabelViewModel(),MakeUp= new RealAndLabelViewModel());

            // The base graph reads these Real controls, so they are assigned after the children
            // exist and before the two update calls.
            ThresholdRealVm = Threshold.Real;
            RatioRealVm = Ratio.Real;
            KneeRealVm= Knee.Real;
            MakeUpRealVm = MakeUp.Real;

            UpdateGraphOutputValidity();
            UpdateGraphColour();
        }

        public RealAndLabelViewModel Threshold { get; private set; }
        public RealAndLabelViewModel Ratio { get; private set; }
        public RealAndLabelViewModel Knee { get; private set; }
        public RealAndLabelViewModel MakeUp { get; private set; }

        public override void LoadInScope(AssignerScope assignerScope)
        {
            LoadAllScopedChildren(assignerScope);
            // The names are resolved relative to the caller's scope, so the same keys serve any
            // section that supplies its own prefix.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { Threshold, $"Threshold" },
                    { Ratio, $"Ratio" },
                    { Knee, $"Knee" },
                    { MakeUp, $"MakeUp" },
                });
        }
    }
}
