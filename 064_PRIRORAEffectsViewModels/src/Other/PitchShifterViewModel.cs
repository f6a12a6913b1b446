/*
 * Builds the view model for a pitch-shifter effect: five real-valued assigner controls (mix,
 * pitch, fine pitch, delay, feedback), two LED switch controls and a string value display for
 * semitones, and optionally five label displays. The constructor creates and registers them
 * through AddChildren, with a readonly flag deciding whether the labels exist. LoadInScope passes
 * each control, with a string name, to an AssignerScope.
 */
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Effects.ViewModels.Other
{
    public class PitchShifterViewModel :
        ContainerViewModel,
        ILoadsInAssignerScope
    {
        /// <summary>
        /// Fixed at construction; LoadInScope reads it to skip the label batch when no labels were
        /// made.
        /// </summary>
        private readonly bool includesLabelDisplays;

        public PitchShifterViewModel(bool makeLabelViewModels = false)
        {
            includesLabelDisplays = makeLabelViewModels;

            // Three control types are added in one call; only the five real-valued controls get a
            // label counterpart below, the switches and semitone display have none.
            AddChildren(
                Mix = new SelectableRealAssignerControlData(),
                Pitch = new SelectableRealAssignerControlData(),
                PitchFine = new SelectableRealAssignerControlData(),
                Delay = new SelectableRealAssignerControlData(),
                Feedback = new SelectableRealAssignerControlData(),
                PitchIncSemiTone = new LedSwitchAssignerControlViewModel(),
                PitchDecSemiTone = new LedSwitchAssignerControlViewModel(),
                PitchSemitone = new ValueDisplayStringViewModel());
            if (includesLabelDisplays)
            {
                AddChildren(
                    MixLabel = new LabelDisplayViewModel(),
                    PitchLabel = new LabelDisplayViewModel(),
                    PitchFineLabel = new LabelDisplayViewModel(),
                    DelayLabel = new LabelDisplayViewModel(),
                    FeedbackLabel = new LabelDisplayViewModel());
            }
        }

        /// <summary>
        /// Fixed for the class, reporting this view model as the PitchShifter entry of
        /// EffectsRackType.
        /// </summary>
        public EffectsRackType EffectType => EffectsRackType.PitchShifter;

        public SelectableRealAssignerControlData Mix { get; private set; }
        public SelectableRealAssignerControlData Pitch { get; private set; }
        public SelectableRealAssignerControlData PitchFine { get; private set; }
        public SelectableRealAssignerControlData Delay { get; private set; }
        public SelectableRealAssignerControlData Feedback { get; private set; }

        public LedSwitchAssignerControlViewModel PitchIncSemiTone { get; private set; }
        public LedSwitchAssignerControlViewModel PitchDecSemiTone { get; private set; }

        public ValueDisplayStringViewModel PitchSemitone { get; private set; }

        /// <summary>
        /// These five label properties stay null unless the constructor was given true.
        /// </summary>
        public LabelDisplayViewModel MixLabel { get; private set; }
        public LabelDisplayViewModel PitchLabel { get; private set; }
        public LabelDisplayViewModel PitchFineLabel { get; private set; }
        public LabelDisplayViewModel DelayLabel { get; private set; }
        public LabelDisplayViewModel FeedbackLabel { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // All eight controls share one dictionary because each is used as an
            // IBuildsAssignerControl key; the string beside each is the name it is built under.
            assignerScope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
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
            // The label properties are null when the flag is false, and a null Dictionary key
            // throws ArgumentNullException, so this guard must match the one in the constructor.
            if (includesLabelDisplays)
            {
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> {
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
