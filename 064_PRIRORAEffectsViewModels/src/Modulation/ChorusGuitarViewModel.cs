/*
 * Builds the assignable controls for a guitar chorus effect, with optional label displays, and
 * registers them with an assigner scope under string keys. The constructor creates each control
 * once, attaches it as a child and stores the label flag. LoadInScope reuses those same instances,
 * so it relies on construction having run. Seven real-valued controls can have labels, while the
 * bass mode switch has none.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.Effects.ViewModels.Modulation
{
    public class ChorusGuitarViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Read in LoadInScope so labels are registered only if the constructor built them; when
        /// false, all label properties remain null.
        /// </summary>
        private readonly bool makeLabelViewModel;

        public ChorusGuitarViewModel(bool makeLabelViewModel = false)
        {
            this.makeLabelViewModel = makeLabelViewModel;

            // Seven real-valued controls plus one LED switch, each stored in its property as it is
            // passed to AddChildren.
            AddChildren(

                Mix = new SelectableRealAssignerControlData(),
                ModRate = new SelectableRealAssignerControlData(),
                ModDepth = new SelectableRealAssignerControlData(),
                Width = new SelectableRealAssignerControlData(),
                ToneLow = new SelectableRealAssignerControlData(),
                ToneMid = new SelectableRealAssignerControlData(),
                ToneHigh = new SelectableRealAssignerControlData(),
                BassMode = new LedSwitchAssignerControlViewModel()
                );

            if (makeLabelViewModel)
            {
                // Seven labels, one for each real-valued control; BassMode gets no label, so this
                // batch is one shorter than the control batch.
                AddChildren(
                    MixLabel = new LabelDisplayViewModel(),
                    ModRateLabel = new LabelDisplayViewModel(),
                    ModDepthLabel = new LabelDisplayViewModel(),
                    WidthLabel = new LabelDisplayViewModel(),
                    ToneLowLabel = new LabelDisplayViewModel(),
                    ToneMidLabel = new LabelDisplayViewModel(),
                    ToneHighLabel = new LabelDisplayViewModel()
                    );
            }
        }

        public EffectsRackType EffectType => EffectsRackType.ChorusGuitar;

        public SelectableRealAssignerControlData Mix { get; private set; }
        public SelectableRealAssignerControlData ModRate { get; private set; }
        public SelectableRealAssignerControlData ModDepth { get; private set; }
        public SelectableRealAssignerControlData Width { get; private set; }
        public SelectableRealAssignerControlData ToneLow { get; private set; }
        public SelectableRealAssignerControlData ToneMid { get; private set; }
        public SelectableRealAssignerControlData ToneHigh { get; private set; }
        /// <summary>
        /// Switch-type control, unlike the real-valued ones above; it is registered under
        /// "BassModeButton" rather than its property name.
        /// </summary>
        public LedSwitchAssignerControlViewModel BassMode { get; private set; }

        public LabelDisplayViewModel MixLabel { get; private set; }
        public LabelDisplayViewModel ModRateLabel { get; private set; }
        public LabelDisplayViewModel ModDepthLabel { get; private set; }
        public LabelDisplayViewModel WidthLabel { get; private set; }
        public LabelDisplayViewModel ToneLowLabel { get; private set; }
        public LabelDisplayViewModel ToneMidLabel { get; private set; }
        public LabelDisplayViewModel ToneHighLabel { get; private set; }

        public virtual void LoadInScope(AssignerScope assignerScope) 
        {
            // Keys match property names except for BassMode. Dictionary keys must be unique and
            // non-null, which holds because every control is a distinct instance created in the
            // constructor.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Mix, "Mix" },
                { ModRate, "ModRate" },
                { ModDepth, "ModDepth" },
                { Width, "Width" },
                { ToneLow, "ToneLow" },
                { ToneMid, "ToneMid" },
                { ToneHigh, "ToneHigh" },
                { BassMode, "BassModeButton" }
            });

            // Guarded by the same flag as the constructor, because labels that were never built
            // are null and would throw as dictionary keys; each label key is the control name plus
            // "Display".
            if (makeLabelViewModel)
            {
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { MixLabel, "MixDisplay" },
                    { ModRateLabel, "ModRateDisplay" },
                    { ModDepthLabel, "ModDepthDisplay" },
                    { WidthLabel, "WidthDisplay" },
                    { ToneLowLabel, "ToneLowDisplay" },
                    { ToneMidLabel, "ToneMidDisplay" },
                    { ToneHighLabel, "ToneHighDisplay" }
                });
            }
        }
    }
}
