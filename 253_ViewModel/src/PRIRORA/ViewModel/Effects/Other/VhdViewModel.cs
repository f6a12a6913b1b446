/*
 * Builds the view model for the VHD effect. The constructor creates five real-valued controls, one
 * LED switch and an input meter, and adds them as container children. LoadInScope then passes
 * those same instances to an assigner scope under string names. Several of those names differ from
 * the property names, so renaming a property does not change the name it is built under.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Other
{
    public class VhdViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public VhdViewModel()
        {
            AddChildren(
                Input = new SelectableRealAssignerControlData(),
                Clip = new LedSwitchAssignerControlViewModel(),
                Depth = new SelectableRealAssignerControlData(),
                Shape = new SelectableRealAssignerControlData(),
                Order = new SelectableRealAssignerControlData(),
                OutputGain = new SelectableRealAssignerControlData(),
                InputMeter = new MeterViewModel());
        }

        public EffectsRackType EffectType => EffectsRackType.VHD;

        public SelectableRealAssignerControlData Input { get; private set; }
        public LedSwitchAssignerControlViewModel Clip { get; private set; }
        public SelectableRealAssignerControlData Depth { get; private set; }
        public SelectableRealAssignerControlData Shape { get; private set; }
        public SelectableRealAssignerControlData Order { get; private set; }
        public SelectableRealAssignerControlData OutputGain { get; private set; }
        public MeterViewModel InputMeter { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Depth is built as "Effect", Shape as "Curve" and OutputGain as "Output"; the other
            // four use their own property names.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {Input, "Input"},
                {Clip, "Clip"},
                {Depth, "Effect"},
                {Shape, "Curve"},
                {Order, "Order"},
                {OutputGain, "Output"},
                {InputMeter, "InputMeter"}
            });
        }
    }
}
