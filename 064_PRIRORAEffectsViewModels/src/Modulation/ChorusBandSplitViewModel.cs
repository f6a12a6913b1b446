/*
 * Builds the assignable parameter controls for a band-split chorus effect and, when asked, a
 * matching set of label displays, then hands both to an assigner scope under fixed string keys.
 * The constructor creates every control once and attaches it as a child. LoadInScope later reads
 * the same instances back through the properties, so construction must finish before the scope is
 * loaded. The constructor flag is stored so that both steps agree on whether labels exist.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.Effects.ViewModels.Modulation
{
    public class ChorusBandSplitViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Kept from construction so LoadInScope registers labels only when the constructor created
        /// them; with false, every label property stays null.
        /// </summary>
        private readonly bool makeLabelViewModel;

        public ChorusBandSplitViewModel(bool makeLabelViewModel = false)
        {
            this.makeLabelViewModel = makeLabelViewModel;

            // Eight real-valued controls: a mix, a depth and rate pair for each of the low, mid
            // and high bands, and a band mix. Each is assigned to its property in the same
            // expression that passes it to AddChildren.
            AddChildren(

                Mix = new SelectableRealAssignerControlData(),
                ModDepthLow = new SelectableRealAssignerControlData(),
                ModRateLow = new SelectableRealAssignerControlData(),
                ModDepthMid = new SelectableRealAssignerControlData(),
                ModRateMid = new SelectableRealAssignerControlData(),
                ModDepthHigh = new SelectableRealAssignerControlData(),
                ModRateHigh = new SelectableRealAssignerControlData(),
                BandMix = new SelectableRealAssignerControlData()
                );

            if (makeLabelViewModel)
            {
                // One label per control, in the same order, added as a second batch of children
                // only when requested.
                AddChildren(
                    MixLabel = new LabelDisplayViewModel(),
                    ModDepthLowLabel = new LabelDisplayViewModel(),
                    ModRateLowLabel = new LabelDisplayViewModel(),
                    ModDepthMidLabel = new LabelDisplayViewModel(),
                    ModRateMidLabel = new LabelDisplayViewModel(),
                    ModDepthHighLabel = new LabelDisplayViewModel(),
                    ModRateHighLabel = new LabelDisplayViewModel(),
                    BandMixLabel = new LabelDisplayViewModel()
                    );
            }
        }

        /// <summary>
        /// Fixed rack type identifying this view model; it does not depend on the label flag.
        /// </summary>
        public EffectsRackType EffectType => EffectsRackType.ChorusBandSplit;

        public SelectableRealAssignerControlData Mix { get; private set; }
        public SelectableRealAssignerControlData ModDepthLow { get; private set; }
        public SelectableRealAssignerControlData ModRateLow { get; private set; }
        public SelectableRealAssignerControlData ModDepthMid { get; private set; }
        public SelectableRealAssignerControlData ModRateMid { get; private set; }
        public SelectableRealAssignerControlData ModDepthHigh { get; private set; }
        public SelectableRealAssignerControlData ModRateHigh { get; private set; }
        public SelectableRealAssignerControlData BandMix { get; private set; }

        public LabelDisplayViewModel MixLabel { get; private set; }
        public LabelDisplayViewModel ModDepthLowLabel { get; private set; }
        public LabelDisplayViewModel ModRateLowLabel { get; private set; }
        public LabelDisplayViewModel ModDepthMidLabel { get; private set; }
        public LabelDisplayViewModel ModRateMidLabel { get; private set; }
        public LabelDisplayViewModel ModDepthHighLabel { get; private set; }
        public LabelDisplayViewModel ModRateHighLabel { get; private set; }
        public LabelDisplayViewModel BandMixLabel { get; private set; }

        /// <summary>
        /// Registers each control with the scope under a string key. Control keys match the
        /// property names, while label keys add a "Display" suffix, so MixLabel goes in as
        /// "MixDisplay".
        /// </summary>
        public virtual void LoadInScope(AssignerScope assignerScope) 
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Mix, "Mix" },
                { ModDepthLow, "ModDepthLow" },
                { ModRateLow, "ModRateLow" },
                { ModDepthMid, "ModDepthMid" },
                { ModRateMid, "ModRateMid" },
                { ModDepthHigh, "ModDepthHigh" },
                { ModRateHigh, "ModRateHigh" },
                { BandMix, "BandMix" }
            });

            // Skipped when no labels were made, because the label properties are then null and a
            // null Dictionary key throws ArgumentNullException.
            if (makeLabelViewModel)
            {
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { MixLabel, "MixDisplay" },
                    { ModDepthLowLabel, "ModDepthLowDisplay" },
                    { ModRateLowLabel, "ModRateLowDisplay" },
                    { ModDepthMidLabel, "ModDepthMidDisplay" },
                    { ModRateMidLabel, "ModRateMidDisplay" },
                    { ModDepthHighLabel, "ModDepthHighDisplay" },
                    { ModRateHighLabel, "ModRateHighDisplay" },
                    { BandMixLabel, "BandMixDisplay" }
                });
            }
        }
    }
}
