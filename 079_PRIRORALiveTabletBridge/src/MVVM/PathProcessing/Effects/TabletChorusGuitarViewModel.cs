/*
 * Extends the guitar chorus view model with seven text displays for mix, modulation rate and
 * depth, width and three tone bands. They are bound after the base controls, under scope names
 * equal to their property names.
 */
namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    using System.Collections.Generic;
    using PRIRORA.Effects.ViewModels.Modulation;
    using PRIRORA.UIFramework.Assigner;


    public class TabletChorusGuitarViewModel : ChorusGuitarViewModel
    {
        public LabelDisplayViewModel MixDisplay { get; private set; }
        public LabelDisplayViewModel ModRateDisplay { get; private set; }
        public LabelDisplayViewModel ModDepthDisplay { get; private set; }
        public LabelDisplayViewModel WidthDisplay { get; private set; }
        public LabelDisplayViewModel ToneLowDisplay { get; private set; }
        public LabelDisplayViewModel ToneMidDisplay { get; private set; }
        public LabelDisplayViewModel ToneHighDisplay { get; private set; }


        /// <summary>
        /// Passes false to the base constructor; the displays are plain properties, not children
        /// added through AddChildren.
        /// </summary>
        public TabletChorusGuitarViewModel()
            : base(false)
        {
            MixDisplay = new LabelDisplayViewModel();
            ModRateDisplay = new LabelDisplayViewModel();
            ModDepthDisplay = new LabelDisplayViewModel();
            WidthDisplay = new LabelDisplayViewModel();
            ToneLowDisplay = new LabelDisplayViewModel();
            ToneMidDisplay = new LabelDisplayViewModel();
            ToneHighDisplay = new LabelDisplayViewModel();
        }


        /// <summary>
        /// Base bindings run first, then one dictionary binds all seven labels in a single
        /// BuildAssignerControls call; for example, ToneLowDisplay binds to ToneLowDisplay.
        /// </summary>
        public override void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {MixDisplay, "MixDisplay"},
                {ModRateDisplay, "ModRateDisplay"},
                {ModDepthDisplay, "ModDepthDisplay"},
                {WidthDisplay, "WidthDisplay"},
                {ToneLowDisplay, "ToneLowDisplay"},
                {ToneMidDisplay, "ToneMidDisplay"},
                {ToneHighDisplay, "ToneHighDisplay"},
            });
        }
    }
}
