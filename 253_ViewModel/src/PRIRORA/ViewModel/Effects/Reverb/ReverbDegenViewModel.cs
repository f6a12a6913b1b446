/*
 * Builds the view model for the ReverbDegen effect and reports EffectsRackType.ReverbDegen as its
 * type. The constructor creates eight real-valued controls as container children. LoadInScope
 * passes those same instances to an assigner scope under names that match the property names, so
 * it has to be called after construction.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Reverb
{
    public class ReverbDegenViewModel : ContainerViewModel,
      ILoadsInAssignerScope
    {
        public ReverbDegenViewModel()
        {
            // The assignments happen while the arguments are evaluated, so every property refers
            // to the same instance that AddChildren receives and that LoadInScope later registers.
            AddChildren(
                Mix = new SelectableRealAssignerControlData(),
                PreDelay = new SelectableRealAssignerControlData(),
                Size = new SelectableRealAssignerControlData(),
                Damping = new SelectableRealAssignerControlData(),
                Texture = new SelectableRealAssignerControlData(),
                Amount = new SelectableRealAssignerControlData(),
                HpfFreq = new SelectableRealAssignerControlData(),
                LpfFreq = new SelectableRealAssignerControlData());
        }

        public EffectsRackType EffectType => EffectsRackType.ReverbDegen;
        public SelectableRealAssignerControlData Mix { get; private set; }
        public SelectableRealAssignerControlData PreDelay { get; private set; }
        public SelectableRealAssignerControlData Size { get; private set; }
        public SelectableRealAssignerControlData Damping { get; private set; }
        public SelectableRealAssignerControlData Texture { get; private set; }
        public SelectableRealAssignerControlData Amount { get; private set; }
        public SelectableRealAssignerControlData HpfFreq { get; private set; }
        public SelectableRealAssignerControlData LpfFreq { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // A single BuildAssignerControls call covers all eight controls, because unlike the
            // labels in PitchShifterViewModel, no group here is optional.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {Mix, "Mix"},
                {PreDelay, "PreDelay"},
                {Size, "Size"},
                {Damping, "Damping"},
                {Texture, "Texture"},
                {Amount, "Amount"},
                {HpfFreq, "HpfFreq"},
                {LpfFreq, "LpfFreq"}
            });
        }
    }
}
