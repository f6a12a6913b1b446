/*
 * Builds the small-screen view model for the tape echo effect, following the same pattern as the
 * simple delay small-screen model but with eight value controls instead of seven. The constructor
 * creates twelve children, stores each in a property and registers them all through one
 * AddChildren call. LoadInScope first loads the eight value-and-display controls by name pair,
 * then copies the constructor's flag onto each one's InputTextIncludesUnits. Last, it hands the
 * four tempo-related controls to BuildAssignerControls in a single dictionary.
 */
namespace PRIRORA.Effects.ViewModels.Delay.TapeEchoDelay
{
    using System.Collections.Generic;

    using UIFramework.Assigner;
    using PRIRORA.ViewModel;

    public class TapeEchoDelaySmallScreenVm
        : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Fixed at construction and applied uniformly to all eight displays in LoadInScope. No
        /// other member writes or reads it.
        /// </summary>
        private bool valueAndUnitsTextStyledTogether;

        /// <summary>
        /// The default of true means that omitting the argument sets InputTextIncludesUnits to true
        /// on every display.
        /// </summary>
        public TapeEchoDelaySmallScreenVm(bool valueAndUnitsTextStyledTogether = true)
        {
            this.valueAndUnitsTextStyledTogether = valueAndUnitsTextStyledTogether;
            // Each new control is assigned to its property inside the argument list, so the child
            // registered here and the property are the same object.
            AddChildren(
                this.Bpm = new BPMViewModel(),
                this.NoteValue = new EnumValueAssignerControlViewModel(),
                this.TempoLink = new LedSwitchAssignerControlViewModel(),
                this.DelayTimeTempo = new TempoButtonViewModel(),
                this.Mix = new DisplayStringAndRealValueViewModel(),
                this.Time = new DisplayStringAndRealValueViewModel(),
                this.Repeats = new DisplayStringAndRealValueViewModel(),
                this.WowAndFlutter = new DisplayStringAndRealValueViewModel(),
                this.Drive = new DisplayStringAndRealValueViewModel(),
                this.Bass = new DisplayStringAndRealValueViewModel(),
                this.Treble = new DisplayStringAndRealValueViewModel(),
                this.OutputGain = new DisplayStringAndRealValueViewModel()
                );
        }

        /// <summary>
        /// This returns one fixed relative path with escaped backslash separators. Unlike the
        /// simple delay model, there is no separate short variant.
        /// </summary>
        public string TapeEchoDelayImage
        {
            get { return "Delay\\TapeEcho\\TapEch-5_7.png"; }
        }

        public BPMViewModel Bpm { get; private set; }

        public EnumValueAssignerControlViewModel NoteValue { get; private set; }

        public LedSwitchAssignerControlViewModel TempoLink { get; private set; }

        public TempoButtonViewModel DelayTimeTempo { get; private set; }

        public DisplayStringAndRealValueViewModel Mix { get; private set; }

        public DisplayStringAndRealValueViewModel Time { get; private set; }

        public DisplayStringAndRealValueViewModel Repeats { get; private set; }

        public DisplayStringAndRealValueViewModel WowAndFlutter { get; private set; }

        public DisplayStringAndRealValueViewModel Drive { get; private set; }

        public DisplayStringAndRealValueViewModel Bass { get; private set; }

        public DisplayStringAndRealValueViewModel Treble { get; private set; }

        public DisplayStringAndRealValueViewModel OutputGain { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Unlike the simple delay model, each first name here ends in Bar while the second
            // ends in Display, for example Mix loads as MixBar with MixDisplay.
            this.Mix.LoadInScope(assignerScope, "MixBar", "MixDisplay");
            this.Time.LoadInScope(assignerScope, "TimeBar", "TimeDisplay");
            this.Repeats.LoadInScope(assignerScope, "RepeatsBar", "RepeatsDisplay");
            this.WowAndFlutter.LoadInScope(assignerScope, "WowAndFlutterBar", "WowAndFlutterDisplay");
            this.Drive.LoadInScope(assignerScope, "DriveBar", "DriveDisplay");
            this.Bass.LoadInScope(assignerScope, "BassBar", "BassDisplay");
            this.Treble.LoadInScope(assignerScope, "TrebleBar", "TrebleDisplay");
            this.OutputGain.LoadInScope(assignerScope, "OutputGainBar", "OutputGainDisplay");

            // The flag is set only after every loading call above has run. Each DisplayString is
            // read from its control at that point.
            this.Mix.DisplayString.InputTextIncludesUnits = this.valueAndUnitsTextStyledTogether;
            this.Time.DisplayString.InputTextIncludesUnits = this.valueAndUnitsTextStyledTogether;
            this.Repeats.DisplayString.InputTextIncludesUnits = this.valueAndUnitsTextStyledTogether;
            this.WowAndFlutter.DisplayString.InputTextIncludesUnits = this.valueAndUnitsTextStyledTogether;
            this.Drive.DisplayString.InputTextIncludesUnits = this.valueAndUnitsTextStyledTogether;
            this.Bass.DisplayString.InputTextIncludesUnits = this.valueAndUnitsTextStyledTogether;
            this.Treble.DisplayString.InputTextIncludesUnits = this.valueAndUnitsTextStyledTogether;
            this.OutputGain.DisplayString.InputTextIncludesUnits = this.valueAndUnitsTextStyledTogether;

            // Only the four tempo-related controls go through this call. Each key is a distinct
            // instance, because a repeated key would make the initializer's Add throw
            // ArgumentException.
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
