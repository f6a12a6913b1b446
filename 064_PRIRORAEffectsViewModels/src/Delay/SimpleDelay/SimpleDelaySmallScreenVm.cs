/*
 * Builds the small-screen view model for a simple delay effect. The constructor creates eleven
 * child controls, keeps each one in a property that only this class can set, and passes all of
 * them to AddChildren in a single call. LoadInScope then binds the children to an AssignerScope in
 * two ways. The seven value-and-display controls are loaded one at a time by a pair of names, and
 * the four tempo-related controls are built together through BuildAssignerControls. A flag given
 * to the constructor is copied onto each display's InputTextIncludesUnits during loading.
 */
namespace PRIRORA.Effects.ViewModels.Delay.SimpleDelay
{
    using System.Collections.Generic;

    using UIFramework.Assigner;
    using PRIRORA.ViewModel;

    using Effect = NetworkTypes.EffectsRackType;

    public class SimpleDelaySmallScreenVm
        : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// This is set only in the constructor and read only in LoadInScope, so every display
        /// loaded by one instance gets the same value.
        /// </summary>
        private bool valueAndUnitsTextStyledTogether;
        private Effect delayType;

        /// <summary>
        /// valueAndUnitsTextStyledTogether defaults to true, so a caller that passes only delType
        /// gets InputTextIncludesUnits set to true on all seven displays.
        /// </summary>
        public SimpleDelaySmallScreenVm(Effect delType, bool valueAndUnitsTextStyledTogether = true)
        {
            this.DelayType = delType;
            this.valueAndUnitsTextStyledTogether = valueAndUnitsTextStyledTogether;
            // Each argument assigns a new control to its property and passes that same instance
            // on, so the property and the child list refer to one object. After construction none
            // of these properties is null.
            this.AddChildren(
                this.Bpm = new BPMViewModel(),
                this.NoteValue = new EnumValueAssignerControlViewModel(),
                this.TempoLink = new LedSwitchAssignerControlViewModel(),
                this.DelayTimeTempo = new TempoButtonViewModel(),
                this.Mix = new DisplayStringAndRealValueViewModel(),
                this.DelayTime = new DisplayStringAndRealValueViewModel(),
                this.Feedback = new DisplayStringAndRealValueViewModel(),
                this.LowPass = new DisplayStringAndRealValueViewModel(),
                this.HighPass = new DisplayStringAndRealValueViewModel(),
                this.ModRate = new DisplayStringAndRealValueViewModel(),
                this.ModDepth = new DisplayStringAndRealValueViewModel()
                );
        }

        public BPMViewModel Bpm { get; private set; }

        public EnumValueAssignerControlViewModel NoteValue { get; private set; }

        public LedSwitchAssignerControlViewModel TempoLink { get; private set; }

        public TempoButtonViewModel DelayTimeTempo { get; private set; }

        public DisplayStringAndRealValueViewModel Mix { get; private set; }

        public DisplayStringAndRealValueViewModel DelayTime { get; private set; }

        public DisplayStringAndRealValueViewModel Feedback { get; private set; }

        public DisplayStringAndRealValueViewModel LowPass { get; private set; }

        public DisplayStringAndRealValueViewModel HighPass { get; private set; }

        public DisplayStringAndRealValueViewModel ModRate { get; private set; }

        public DisplayStringAndRealValueViewModel ModDepth { get; private set; }

        /// <summary>
        /// The setter only stores the value, with no check. The constructor fills it from delType.
        /// </summary>
        public Effect DelayType
        {
            get
            {
                return this.delayType;
            }

            set
            {
                this.delayType = value;
            }
        }

        /// <summary>
        /// These are fixed relative paths. The doubled backslashes are C# string escapes, so each
        /// separator is a single backslash.
        /// </summary>
        public string SimpleDelayImage
        {
            get { return "Delay\\EchoDelay\\EchDel-L-57.png"; }
        }

        public string ShortSimpleDelayImage
        {
            get { return "Delay\\EchoDelay\\EchDel-S-57.png"; }
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The first name of each pair is the property name, and the second adds a Display
            // suffix, for example DelayTime and DelayTimeDisplay. The names are literals, so
            // renaming a property leaves them unchanged.
            this.Mix.LoadInScope(assignerScope, "Mix", "MixDisplay");
            this.DelayTime.LoadInScope(assignerScope, "DelayTime", "DelayTimeDisplay");
            this.Feedback.LoadInScope(assignerScope, "Feedback", "FeedbackDisplay");
            this.LowPass.LoadInScope(assignerScope, "LowPass", "LowPassDisplay");
            this.HighPass.LoadInScope(assignerScope, "HighPass", "HighPassDisplay");
            this.ModRate.LoadInScope(assignerScope, "ModRate", "ModRateDisplay");
            this.ModDepth.LoadInScope(assignerScope, "ModDepth", "ModDepthDisplay");

            // The flag is written only after all seven loading calls have run, and only on these
            // seven value controls. The four tempo controls built below get no such setting.
            this.Mix.DisplayString.InputTextIncludesUnits = this.valueAndUnitsTextStyledTogether;
            this.DelayTime.DisplayString.InputTextIncludesUnits = this.valueAndUnitsTextStyledTogether;
            this.Feedback.DisplayString.InputTextIncludesUnits = this.valueAndUnitsTextStyledTogether;
            this.LowPass.DisplayString.InputTextIncludesUnits = this.valueAndUnitsTextStyledTogether;
            this.HighPass.DisplayString.InputTextIncludesUnits = this.valueAndUnitsTextStyledTogether;
            this.ModRate.DisplayString.InputTextIncludesUnits = this.valueAndUnitsTextStyledTogether;
            this.ModDepth.DisplayString.InputTextIncludesUnits = this.valueAndUnitsTextStyledTogether;
            // A Dictionary collection initializer calls Add for each entry, so listing the same
            // control twice would throw ArgumentException. Here each key is a distinct instance
            // created in the constructor.
            assignerScope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
                {
                    { this.Bpm, "BPM" },
                    { this.NoteValue, "NoteValue" },
                    { this.TempoLink, "TempoLink" },
                    { this.DelayTimeTempo, "DelayTimeTempo" }
                });
        }
    }
}
