/*
 * Extends the band split chorus view model with eight text displays for mix, per-band depth and
 * rate, and band mix. Each is bound after the base bindings, under a scope name equal to its
 * property name.
 */
using System.Collections.Generic;
using PRIRORA.Effects.ViewModels.Modulation;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    /// <summary>
    /// The displays are plain properties created in the constructor, not children added through
    /// AddChildren.
    /// </summary>
    public class TabletChorusBandSplitViewModel : ChorusBandSplitViewModel
    {
        public LabelDisplayViewModel MixDisplay { get; private set; }
        public LabelDisplayViewModel ModDepthLowDisplay { get; private set; }
        public LabelDisplayViewModel ModRateLowDisplay { get; private set; }
        public LabelDisplayViewModel ModDepthMidDisplay { get; private set; }
        public LabelDisplayViewModel ModRateMidDisplay { get; private set; }
        public LabelDisplayViewModel ModDepthHighDisplay { get; private set; }
        public LabelDisplayViewModel ModRateHighDisplay { get; private set; }

        public LabelDisplayViewModel BandMixDisplay { get; private set; }
     
        /// <summary>
        /// Passes false to the base constructor and creates all eight labels, so LoadInScope finds
        /// none of them null.
        /// </summary>
        public TabletChorusBandSplitViewModel() : base(false)
        {
            MixDisplay = new LabelDisplayViewModel();
            ModDepthLowDisplay = new LabelDisplayViewModel();
            ModRateLowDisplay = new LabelDisplayViewModel();
            ModDepthMidDisplay = new LabelDisplayViewModel();
            ModRateMidDisplay = new LabelDisplayViewModel();
            ModDepthHighDisplay = new LabelDisplayViewModel();
            ModRateHighDisplay = new LabelDisplayViewModel();

            BandMixDisplay = new LabelDisplayViewModel();

        }


        /// <summary>
        /// Base bindings come first; the dictionary then maps each label to its same-named scope
        /// entry, for example ModRateHighDisplay to ModRateHighDisplay.
        /// </summary>
        public override void LoadInScope(AssignerScope assignerScope)
        {
 	        base.LoadInScope(assignerScope);
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> 
            { 
                {MixDisplay, "MixDisplay"}
                ,{ModDepthLowDisplay, "ModDepthLowDisplay"}
                ,{ModRateLowDisplay, "ModRateLowDisplay"}
                ,{ModDepthMidDisplay, "ModDepthMidDisplay"}
                ,{ModRateMidDisplay, "ModRateMidDisplay"}
                ,{ModDepthHighDisplay, "ModDepthHighDisplay"}
                ,{ModRateHighDisplay, "ModRateHighDisplay"}
                ,{BandMixDisplay, "BandMixDisplay"}
            });
        }
    }
}
