/*
 * Tablet version of the gated reverb view model. With the base told not to make label view models,
 * it creates seven label displays, adds them as children and, after the base controls load,
 * registers them with the assigner scope.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Effects.ViewModels.Reverb;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    public class TabletReverbGatedViewModel : ReverbGatedViewModel
    {
        public LabelDisplayViewModel MixDisplay { get; private set; }

        public LabelDisplayViewModel SizeDisplay { get; private set; }

        public LabelDisplayViewModel DiffusionDisplay { get; private set; }

        public LabelDisplayViewModel ColourDisplay { get; private set; }

        public LabelDisplayViewModel GateTimeDisplay { get; private set; }

        public LabelDisplayViewModel ReleaseDisplay { get; private set; }

        public LabelDisplayViewModel ThresholdDisplay { get; private set; }

        public TabletReverbGatedViewModel()
            : base(makeLabelViewModels: false)
        {
            // Each assignment inside the arguments stores a property and adds it as a child in the
            // same call.
            AddChildren(
                    (MixDisplay = new LabelDisplayViewModel()),
                    (SizeDisplay = new LabelDisplayViewModel()),
                    (DiffusionDisplay = new LabelDisplayViewModel()),
                    (ColourDisplay = new LabelDisplayViewModel()),
                    (GateTimeDisplay = new LabelDisplayViewModel()),
                    (ReleaseDisplay = new LabelDisplayViewModel()),
                    (ThresholdDisplay = new LabelDisplayViewModel())
                );
        }

        public override void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);

            // Some control names differ from the property names: SizeDisplay, DiffusionDisplay and
            // ColourDisplay use a Verb prefix, and ReleaseDisplay maps to GateReleaseDisplay.
            // Renaming a property therefore does not rename its control.
            assignerScope.BuildAssignerControls(
                new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                {
                    { MixDisplay, "MixDisplay" },
                    { SizeDisplay, "VerbSizeDisplay" },
                    { DiffusionDisplay, "VerbDiffusionDisplay" },
                    { ColourDisplay, "VerbColourDisplay" },
                    { GateTimeDisplay, "GateTimeDisplay" },
                    { ReleaseDisplay, "GateReleaseDisplay" },
                    { ThresholdDisplay, "ThresholdDisplay" }
                }
            );
        }
    }
}
