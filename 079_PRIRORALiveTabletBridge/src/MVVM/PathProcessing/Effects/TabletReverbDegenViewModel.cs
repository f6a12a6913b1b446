/*
 * Tablet version of the degen reverb view model. The base is built without its own label view
 * models, and this class creates eight label displays in their place. It adds them as children and
 * registers them with the assigner scope under control names after the base controls. The
 * dictionary keys are the display instances, so each must be a distinct object.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Effects.ViewModels.Reverb;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    public class TabletReverbDegenViewModel : ReverbDegenViewModel
    {
        public LabelDisplayViewModel MixDisplay { get; private set; }

        public LabelDisplayViewModel PreDelayDisplay { get; private set; }

        public LabelDisplayViewModel SizeDisplay { get; private set; }

        public LabelDisplayViewModel DampingDisplay { get; private set; }

        public LabelDisplayViewModel TextureDisplay { get; private set; }

        public LabelDisplayViewModel AmountDisplay { get; private set; }

        public LabelDisplayViewModel HpfFreqDisplay { get; private set; }

        public LabelDisplayViewModel LpfFreqDisplay { get; private set; }

        /// <summary>
        /// Uses the small-screen base layout: the base makes no label view models.
        /// </summary>
        public TabletReverbDegenViewModel()
            : base(makeLabelViewModels: false)
        {
            // Each assignment sets the property and yields the new instance, so this one call both
            // stores all eight displays and adds them as children, in argument order.
            AddChildren(
                    (MixDisplay = new LabelDisplayViewModel()),
                    (PreDelayDisplay = new LabelDisplayViewModel()),
                    (SizeDisplay = new LabelDisplayViewModel()),
                    (DampingDisplay = new LabelDisplayViewModel()),
                    (TextureDisplay = new LabelDisplayViewModel()),
                    (AmountDisplay = new LabelDisplayViewModel()),
                    (HpfFreqDisplay = new LabelDisplayViewModel()),
                    (LpfFreqDisplay = new LabelDisplayViewModel())
                );
        }

        public override void LoadInScope(AssignerScope assignerScope)
        {
            // The base controls are loaded before the labels are built; here the control names
            // match the property names.
            base.LoadInScope(assignerScope);

            assignerScope.BuildAssignerControls(
                new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                {
                    { MixDisplay, "MixDisplay" },
                    { PreDelayDisplay, "PreDelayDisplay" },
                    { SizeDisplay, "SizeDisplay" },
                    { DampingDisplay, "DampingDisplay" },
                    { TextureDisplay, "TextureDisplay" },
                    { AmountDisplay, "AmountDisplay" },
                    { HpfFreqDisplay, "HpfFreqDisplay" },
                    { LpfFreqDisplay, "LpfFreqDisplay" }
                }
            );
        }
    }
}
