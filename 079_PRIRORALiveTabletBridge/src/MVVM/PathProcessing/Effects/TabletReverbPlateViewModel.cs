/*
 * Tablet version of the plate reverb view model. With the base told not to make its label view
 * models, it creates eight label displays, adds them as children, and registers them with the
 * assigner scope once the base controls are loaded.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Effects.ViewModels.Reverb;
using PRIRORA.Effects.ViewModels.Tools.PhaseScope;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    public class TabletReverbPlateViewModel : ReverbPlateViewModel
    {
        public LabelDisplayViewModel MixDisplay { get; private set; }

        public LabelDisplayViewModel VerbMixDisplay { get; private set; }

        public LabelDisplayViewModel SizeDisplay { get; private set; }

        public LabelDisplayViewModel DecayDisplay { get; private set; }

        public LabelDisplayViewModel DiffusionDisplay { get; private set; }

        public LabelDisplayViewModel DampLoDisplay { get; private set; }

        public LabelDisplayViewModel DampHiDisplay { get; private set; }

        public LabelDisplayViewModel ColourDisplay { get; private set; }

        public TabletReverbPlateViewModel()
            : base(makeLabelViewModels: false)
        {
            // Children are added in this order, which differs from the declaration order; each
            // assignment stores the property and passes the instance in one step.
            AddChildren(
                    (MixDisplay = new LabelDisplayViewModel()),
                    (SizeDisplay = new LabelDisplayViewModel()),
                    (DiffusionDisplay = new LabelDisplayViewModel()),
                    (ColourDisplay = new LabelDisplayViewModel()),
                    (VerbMixDisplay = new LabelDisplayViewModel()),
                    (DecayDisplay = new LabelDisplayViewModel()),
                    (DampLoDisplay = new LabelDisplayViewModel()),
                    (DampHiDisplay = new LabelDisplayViewModel())
                );
        }

        public override void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);

            // Most control names carry a Verb prefix, and VerbMixDisplay maps to ErVerbMixDisplay.
            // The strings here, not the property names, are what the scope receives for each
            // display.
            assignerScope.BuildAssignerControls(
                new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                {
                    { MixDisplay, "MixDisplay" },
                    { SizeDisplay, "VerbSizeDisplay" },
                    { DiffusionDisplay, "VerbDiffusionDisplay" },
                    { ColourDisplay, "VerbColourDisplay" },
                    { VerbMixDisplay, "ErVerbMixDisplay" },
                    { DecayDisplay, "VerbDecayDisplay" },
                    { DampLoDisplay, "VerbDampLowDisplay" },
                    { DampHiDisplay, "VerbDampHighDisplay" }
                }
            );
        }
    }
}
