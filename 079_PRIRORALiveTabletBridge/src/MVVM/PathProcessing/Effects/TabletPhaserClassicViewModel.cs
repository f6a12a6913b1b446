/*
 * Tablet version of the classic phaser view model. It creates six label display view models and,
 * after the base controls are loaded, registers each one with the assigner scope under its control
 * name so the tablet can show parameter labels.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Effects.Modulation;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    public class TabletPhaserClassicViewModel : PhaserClassicViewModel, ILoadsInAssignerScope
    {
        public LabelDisplayViewModel MixDisplay { get; private set; }

        public LabelDisplayViewModel PolesDisplay { get; private set; }

        public LabelDisplayViewModel FreqDisplay { get; private set; }

        public LabelDisplayViewModel FeedbackDisplay { get; private set; }

        public LabelDisplayViewModel ModRateDisplay { get; private set; }

        public LabelDisplayViewModel ModDepthDisplay { get; private set; }

        /// <summary>
        /// The base takes no layout flag; the tablet adds its label displays.
        /// </summary>
        public TabletPhaserClassicViewModel()
            : base()
        {
            MixDisplay = new LabelDisplayViewModel();
            PolesDisplay = new LabelDisplayViewModel();
            FreqDisplay = new LabelDisplayViewModel();
            FeedbackDisplay = new LabelDisplayViewModel();
            ModRateDisplay = new LabelDisplayViewModel();
            ModDepthDisplay = new LabelDisplayViewModel();
        }

        /// <summary>
        /// Hides the base method with new. Since the class lists ILoadsInAssignerScope again, calls
        /// through that interface reach this version. A call through a PhaserClassicViewModel
        /// reference runs only the base method and skips these labels.
        /// </summary>
        public new void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);

            assignerScope.BuildAssignerControls(
                new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                {
                    { MixDisplay, "MixDisplay" },
                    { PolesDisplay, "PolesDisplay" },
                    { FreqDisplay, "FreqDisplay" },
                    { FeedbackDisplay, "FeedbackDisplay" },
                    { ModRateDisplay, "ModRateDisplay" },
                    { ModDepthDisplay, "ModDepthDisplay" }
                }
            );
        }
    }
}
