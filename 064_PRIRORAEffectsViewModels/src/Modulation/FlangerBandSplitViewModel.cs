/*
 * Builds four assignable controls for a band-split flanger, with optional label displays, and
 * registers them with an assigner scope. The constructor creates and attaches the controls and
 * stores the label flag. LoadInScope reuses the same instances and registers labels only when the
 * flag caused them to be created.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.Effects.ViewModels.Modulation
{
    public class FlangerBandSplitViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// When false, the four Display properties stay null, so LoadInScope must check this flag
        /// before using them.
        /// </summary>
        private readonly bool makeLabelDisplayViewModels;

        public FlangerBandSplitViewModel(bool makeLabelDisplayViewModels = false)
        {
            this.makeLabelDisplayViewModels = makeLabelDisplayViewModels;

            AddChildren(
                
                Mix = new SelectableRealAssignerControlData(),
                ModRate = new SelectableRealAssignerControlData(),
                ModDepth = new SelectableRealAssignerControlData(),
                Feedback = new SelectableRealAssignerControlData());

            if (makeLabelDisplayViewModels)
            {
                AddChildren(
                    MixDisplay = new LabelDisplayViewModel(),
                    ModRateDisplay = new LabelDisplayViewModel(),
                    ModDepthDisplay = new LabelDisplayViewModel(),
                    FeedbackDisplay = new LabelDisplayViewModel());
            }
        }

        /// <summary>
        /// Constant rack type for this view model, independent of the label flag.
        /// </summary>
        public EffectsRackType EffectType => EffectsRackType.FlangerBandsplit;

        public SelectableRealAssignerControlData Mix { get; private set; }
        public SelectableRealAssignerControlData ModRate { get; private set; }
        public SelectableRealAssignerControlData ModDepth { get; private set; }
        public SelectableRealAssignerControlData Feedback { get; private set; }

        public LabelDisplayViewModel MixDisplay { get; private set; }
        public LabelDisplayViewModel ModRateDisplay { get; private set; }
        public LabelDisplayViewModel ModDepthDisplay { get; private set; }
        public LabelDisplayViewModel FeedbackDisplay { get; private set; }


        public virtual void LoadInScope(AssignerScope assignerScope) 
        {
            // Each control is keyed by a fixed string equal to its property name, so renaming a
            // property does not change the key the scope receives.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Mix, "Mix" },
                { ModRate, "ModRate" },
                { ModDepth, "ModDepth" },
                { Feedback, "Feedback" }
            });

            if (makeLabelDisplayViewModels)
            {
                // Label keys equal the Display property names, so MixDisplay goes in as
                // "MixDisplay". This runs only when labels exist, because a null key would make
                // the Dictionary throw.
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { MixDisplay, "MixDisplay" },
                    { ModRateDisplay, "ModRateDisplay" },
                    { ModDepthDisplay, "ModDepthDisplay" },
                    { FeedbackDisplay, "FeedbackDisplay" }
                });
            }
        }
    }
}
