/*
 * Builds the view model for the pitch shifter effect. The constructor creates five real-valued
 * controls, two LED switches and a string display, plus five label view models when asked, and
 * adds each one as a child of the container. LoadInScope later passes those same instances to an
 * assigner scope, pairing each with a string name. The constructor must therefore run first, and
 * the flag chosen there decides which groups are passed.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Other
{
    public class PitchShifterViewModel : ContainerViewModel,
      ILoadsInAssignerScope
    {
        /// <summary>
        /// Keeps the constructor's makeLabelViewModels choice, because LoadInScope runs later and
        /// must know whether the label properties were ever assigned.
        /// </summary>
        private readonly bool wrapper;
        public PitchShifterViewModel(bool makeLabelViewModels = false)
        {
            wrapper = makeLabelViewModels;
            AddChildren(
                Mix = new SelectableRealAssignerControlData(),
                Pitch = new SelectableRealAssignerControlData(),
                PitchFine = new SelectableRealAssignerControlData(),
                Delay = new SelectableRealAssignerControlData(),
                Feedback = new SelectableRealAssignerControlData(),
                PitchIncSemiTone = new LedSwitchAssignerControlViewModel(),
                PitchDecSemiTone = new LedSwitchAssignerControlViewModel(),
                PitchSemitone = new ValueDisplayStringViewModel());
            // When the flag is false, the five label properties are left null.
            if (wrapper)
            {
                AddChildren(
                    MixLabel = new LabelDisplayViewModel(),
                    PitchLabel = new LabelDisplayViewModel(),
                    PitchFineLabel = new LabelDisplayViewModel(),
                    DelayLabel = new LabelDisplayViewModel(),
                    FeedbackLabel = new LabelDisplayViewModel());
            }
        }

        public EffectsRackType EffectType => EffectsRackType.PitchShifter;

        public string SsPitchShifterImageImage => @"Other\PitchShifter\PiShft-visual-57.png";

        public SelectableRealAssignerControlData Mix { get; private set; }
        public SelectableRealAssignerControlData Pitch { get; private set; }
        public SelectableRealAssignerControlData PitchFine { get; private set; }
        public SelectableRealAssignerControlData Delay { get; private set; }
        public SelectableRealAssignerControlData Feedback { get; private set; }
        public LedSwitchAssignerControlViewModel PitchIncSemiTone { get; private set; }
        public LedSwitchAssignerControlViewModel PitchDecSemiTone { get; private set; }
        public ValueDisplayStringViewModel PitchSemitone { get; private set; }

        /// <summary>
        /// These five stay null unless the constructor received true for makeLabelViewModels.
        /// </summary>
        public LabelDisplayViewModel MixLabel { get; private set; }
        public LabelDisplayViewModel PitchLabel { get; private set; }
        public LabelDisplayViewModel PitchFineLabel { get; private set; }
        public LabelDisplayViewModel DelayLabel { get; private set; }
        public LabelDisplayViewModel FeedbackLabel { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each control instance is a dictionary key, and its string is the name it is built
            // under. The name given for PitchSemitone is spelled "PitchSemiTone", so it differs
            // from the property name in case.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {Mix, "Mix"},
                {Pitch, "Pitch"},
                {PitchFine, "PitchFine"},
                {Delay, "Delay"},
                {Feedback, "Feedback"},
                {PitchIncSemiTone, "PitchIncSemiTone"},
                {PitchDecSemiTone, "PitchDecSemiTone"},
                {PitchSemitone, "PitchSemiTone"}
            });

            // This check is needed because the labels are null when the flag was false, and
            // Dictionary would reject a null key with ArgumentNullException while running the
            // initializer.
            if (wrapper)
            {
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {MixLabel, "MixLabel"},
                    {PitchLabel, "PitchLabel"},
                    {PitchFineLabel, "PitchFineLabel"},
                    {DelayLabel, "DelayLabel"},
                    {FeedbackLabel, "FeedbackLabel"}
                });
            }
        }
    }
}
