/*
 * Supplies the gate transfer-function view model with threshold, depth and knee as labelled real
 * values, plus a ratio control and an invert-mode switch. Unlike the compressor and de-esser
 * variants, Ratio is a plain RealAssignerControlViewModel passed straight to the base, and
 * InvertMode fills an extra switch slot. The constructor wires all five inputs before refreshing
 * graph validity and colour, and LoadInScope binds all five by name in the caller's scope.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.UIFramework.Assigner.Dynamics;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
    public class SsDynamicsSectionGateTransferFunctionViewModel : DynamicsSectionGateTransferFunctionViewModel
    {
        public SsDynamicsSectionGateTransferFunctionViewModel() : base(179)
        {
            AddChildren(Threshold = new RealAndLabelViewModel(), Depth = new RealAndLabelViewModel(), Knee = new RealAndLabelViewModel(), Ratio = new RealAssignerControlViewModel(), InvertMode = new LedSwitchAssignerControlViewModel());
            ThresholdRealVm = Threshold.Real;
            DepthRealVm = Depth.Real;
            KneeRealVm = Knee.Real;
            // Ratio has no label wrapper, so the control itself, not a .Real member, goes to the
            // base slot.
            RatioRealVm = Ratio;
            InvertModeSwitchVm = InvertMode;
            // Both updates run after every slot is set, including InvertModeSwitchVm.
            UpdateGraphOutputValidity();
            UpdateGraphColour();
        }

        public RealAndLabelViewModel Threshold { get; private set; }
        public RealAndLabelViewModel Depth { get; private set; }
        public RealAndLabelViewModel Knee { get; private set; }

        public RealAssignerControlViewModel Ratio { get; private set; }
        public LedSwitchAssignerControlViewModel InvertMode { get; private set; }

        public override void LoadInScope(AssignerScope assignerScope)
        {
            LoadAllScopedChildren(assignerScope);
            // The keys are resolved within the scope passed in by the caller.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { Threshold, $"Threshold" },
                    { Depth, $"Depth" },
                    { Knee, $"Knee" },
                    { Ratio, $"Ratio" },
                    { InvertMode, $"InvertMode" }
                });
        }
    }
}
