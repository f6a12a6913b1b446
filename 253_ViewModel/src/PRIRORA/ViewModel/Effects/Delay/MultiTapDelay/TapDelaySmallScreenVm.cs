/*
 * Presents a multi-tap delay's controls for a small screen as one container of fourteen child view
 * models, all created once in the constructor and exposed as read-only properties. The view models
 * are bound to an assigner scope in two ways. Six numeric parameters each load themselves with a
 * value name and a matching display name. The other eight are handed to the scope together, keyed
 * to their names. A constructor flag decides whether the six numeric parameters' display text
 * carries its units with the value.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Delay.MultiTapDelay
{
    public class TapDelaySmallScreenVm : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Readonly and set only in the constructor, so all six numeric parameters get the same
        /// value each time LoadInScope runs.
        /// </summary>
        private readonly bool valueAndUnitsTextStyledTogether;
        public TapDelaySmallScreenVm(bool valueAndUnitsTextStyledTogether = true)
        {
            this.valueAndUnitsTextStyledTogether = valueAndUnitsTextStyledTogether;

            // Each child is created, assigned to its property and registered in one expression, so
            // every property is non-null before LoadInScope can be called. Registration order
            // follows this list, not the order of the property declarations.
            AddChildren
            (
                (TempoLink = new LedSwitchAssignerControlViewModel()),
                (BPM = new BPMViewModel()),
                (DelayTimeTempo = new TempoButtonViewModel()),
                (NoteValue = new EnumValueAssignerControlViewModel()),
                (Gain = new DisplayStringAndRealValueViewModel()),
                (Delay = new DisplayStringAndRealValueViewModel()),
                (Feedback = new DisplayStringAndRealValueViewModel()),
                (FilterFrequency = new DisplayStringAndRealValueViewModel()),
                (ModRate = new DisplayStringAndRealValueViewModel()),
                (ModDepth = new DisplayStringAndRealValueViewModel()),
                (FilterTypeOff = new LedSwitchAssignerControlViewModel()),
                (FilterTypeLowPass = new LedSwitchAssignerControlViewModel()),
                (FilterTypeHighPass = new LedSwitchAssignerControlViewModel()),
                (FilterTypeBandPass = new LedSwitchAssignerControlViewModel())
            );
        }

        /// <summary>
        /// The private setters are used only by the constructor, so the same instances are kept for
        /// the object's lifetime. Loading a new scope rebinds these instances rather than replacing
        /// them.
        /// </summary>
        public BPMViewModel BPM { get; private set; }
        public TempoButtonViewModel DelayTimeTempo { get; private set; }
        public EnumValueAssignerControlViewModel NoteValue { get; private set; }
        public DisplayStringAndRealValueViewModel Gain { get; private set; }
        public DisplayStringAndRealValueViewModel Delay { get; private set; }
        public DisplayStringAndRealValueViewModel Feedback { get; private set; }
        public DisplayStringAndRealValueViewModel FilterFrequency { get; private set; }
        public DisplayStringAndRealValueViewModel ModRate { get; private set; }
        public DisplayStringAndRealValueViewModel ModDepth { get; private set; }
        public LedSwitchAssignerControlViewModel TempoLink { get; private set; }
        public LedSwitchAssignerControlViewModel FilterTypeOff { get; private set; }
        public LedSwitchAssignerControlViewModel FilterTypeLowPass { get; private set; }
        public LedSwitchAssignerControlViewModel FilterTypeHighPass { get; private set; }
        public LedSwitchAssignerControlViewModel FilterTypeBandPass { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each numeric parameter binds itself to two scope names, the parameter name and the
            // same name with "Display" appended, for example "Gain" and "GainDisplay". These six
            // are not in the dictionary below.
            Gain.LoadInScope(assignerScope, "Gain", "GainDisplay");
            Delay.LoadInScope(assignerScope, "Delay", "DelayDisplay");
            Feedback.LoadInScope(assignerScope, "Feedback", "FeedbackDisplay");
            FilterFrequency.LoadInScope(assignerScope, "FilterFrequency", "FilterFrequencyDisplay");
            ModRate.LoadInScope(assignerScope, "ModRate", "ModRateDisplay");
            ModDepth.LoadInScope(assignerScope, "ModDepth", "ModDepthDisplay");

            // Runs only after each parameter's own LoadInScope, and is applied to all six the same
            // way from the constructor flag.
            Gain.DisplayString.InputTextIncludesUnits = valueAndUnitsTextStyledTogether;
            Delay.DisplayString.InputTextIncludesUnits = valueAndUnitsTextStyledTogether;
            Feedback.DisplayString.InputTextIncludesUnits = valueAndUnitsTextStyledTogether;
            FilterFrequency.DisplayString.InputTextIncludesUnits = valueAndUnitsTextStyledTogether;
            ModRate.DisplayString.InputTextIncludesUnits = valueAndUnitsTextStyledTogether;
            ModDepth.DisplayString.InputTextIncludesUnits = valueAndUnitsTextStyledTogether;

            // Builds the remaining eight controls in one call, each keyed by its own instance with
            // the scope name it binds to. The keys are distinct objects, so the initializer cannot
            // throw on a duplicate key.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {TempoLink, "TempoLink"},
                {BPM, "BPM"}, 
                {DelayTimeTempo, "DelayTimeTempo"},
                {NoteValue, "NoteValue"},
                {FilterTypeOff, "FilterTypeOff"},
                {FilterTypeLowPass, "FilterTypeLowPass"}, 
                {FilterTypeHighPass, "FilterTypeHighPass"}, 
                {FilterTypeBandPass, "FilterTypeBandPass"}, 
            });
        }
    }
}
