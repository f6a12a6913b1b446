/*
 * Builds the view model for a gated reverb effect: seven real-valued assigner controls, plus seven
 * matching labels when requested. The constructor creates the controls and registers them as
 * children. LoadInScope later hands each control to an assigner scope, paired with a string key.
 * The makeLabels flag is fixed at construction and decides both whether labels are created and
 * whether they are bound, so the two steps always agree.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Reverb
{
    public class ReverbGatedViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public ReverbGatedViewModel(bool makeLabelViewModels = false)
        {
            // This must be set before the label branch below, and LoadInScope reads it again
            // later.
            makeLabels = makeLabelViewModels;
            // Each property is assigned inside the argument list, so every control is stored and
            // added as a child in one step.
            AddChildren(
            Mix = new SelectableRealAssignerControlData(),
            Size = new SelectableRealAssignerControlData(),
            Diffusion = new SelectableRealAssignerControlData(),
            Colour = new SelectableRealAssignerControlData(),
            GateTime = new SelectableRealAssignerControlData(),
            Release = new SelectableRealAssignerControlData(),
            Threshold = new SelectableRealAssignerControlData());
            // When labels are not requested, all seven label properties stay null.
            if (makeLabels)
            {
                AddChildren(
                    MixLabel = new LabelDisplayViewModel(),
                    SizeLabel = new LabelDisplayViewModel(),
                    DiffusionLabel = new LabelDisplayViewModel(),
                    ColourLabel = new LabelDisplayViewModel(),
                    GateTimeLabel = new LabelDisplayViewModel(),
                    ReleaseLabel = new LabelDisplayViewModel(),
                    ThresholdLabel = new LabelDisplayViewModel()
                );
            }
        }

        /// <summary>
        /// Constant for every instance; it does not depend on any state.
        /// </summary>
        public EffectsRackType EffectType { get { return EffectsRackType.ReverbGated ; } }
        public SelectableRealAssignerControlData Mix { get ; private set ; }
        public SelectableRealAssignerControlData Size { get ; private set ; }
        public SelectableRealAssignerControlData Diffusion { get ; private set ; }
        public SelectableRealAssignerControlData Colour { get ; private set ; }
        public SelectableRealAssignerControlData GateTime { get ; private set ; }
        public SelectableRealAssignerControlData Release { get ; private set ; }
        public SelectableRealAssignerControlData Threshold { get ; private set ; }
        public LabelDisplayViewModel MixLabel { get ; private set ; }
        public LabelDisplayViewModel SizeLabel { get ; private set ; }
        public LabelDisplayViewModel DiffusionLabel { get ; private set ; }
        public LabelDisplayViewModel ColourLabel { get ; private set ; }
        public LabelDisplayViewModel GateTimeLabel { get ; private set ; }
        public LabelDisplayViewModel ReleaseLabel { get ; private set ; }
        public LabelDisplayViewModel ThresholdLabel { get ; private set ; }

        public virtual void LoadInScope(AssignerScope assignerScope)
        {
            // The keys are the control instances and the values are their binding names. Some
            // names differ from the property names: Size maps to "VerbSize" and Release maps to
            // "GateRelease".
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl,string>
            {
                {Mix, "Mix"},
                {Size, "VerbSize"},
                {Diffusion, "VerbDiffusion"},
                {Colour, "VerbColour"},
                {GateTime, "GateTime"},
                {Release, "GateRelease"},
                {Threshold, "Threshold"}
            });

            // Without this guard, the null label properties would become dictionary keys, and a
            // Dictionary initializer throws ArgumentNullException on a null key.
            if (makeLabels)
            {
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl,string>
                {
                    {MixLabel, "MixLabel"},
                    {SizeLabel, "VerbSizeLabel"},
                    {DiffusionLabel, "VerbDiffusionLabel"},
                    {ColourLabel, "VerbColourLabel"},
                    {GateTimeLabel, "GateTimeLabel"},
                    {ReleaseLabel, "GateReleaseLabel"},
                    {ThresholdLabel, "ThresholdLabel"}
                });
            }
        }

        /// <summary>
        /// Readonly, so label presence cannot change between construction and LoadInScope.
        /// </summary>
        private readonly bool makeLabels;
    }
}
