/*
 * Builds the view model for a small-screen delay panel and ties its eleven child controls to an
 * assigner scope. The constructor creates every child, stores each one in its property and hands
 * all of them to AddChildren, so the properties and the child list share the same instances.
 * LoadInScope then works in three steps. It loads the seven real-valued parameters with a value
 * name and a display name. It applies the units-text flag from construction to each of them. It
 * passes the four tempo-related controls to BuildAssignerControls by name.
 */
using System.Collections.Generic;
using NetworkTypes;
using UIFramework;
using UIFramework.Assigner;

namespace ViewModel.Effects.Delay.SimpleDelay {
    public class SimpleDelaySmallScreenVm : ContainerViewModel, ILoadsInAssignerScope {
        /// <summary>
        /// Fixed by the constructor (default true) and read only in LoadInScope, where it becomes
        /// InputTextIncludesUnits on every parameter's display string.
        /// </summary>
        private bool _valueAndUnitsTextStyledTogether;

        private BPMViewModel _bpm;
        private EnumValueAssignerControlViewModel _noteValue;
        private LedSwitchAssignerControlViewModel _tempoLink;
        private TempoButtonViewModel _tempoDelayTime;
        /// <summary>
        /// Each of these is loaded with two names, the parameter name and the same name followed by
        /// "Display".
        /// </summary>
        private DisplayStringAndRealValueViewModel _mix, _delayTime, _feedback, _lowPass, _hiPass;
        private DisplayStringAndRealValueViewModel _modRate, _modDepth;
        /// <summary>
        /// Only stored here and never read by this class; unlike the control properties its setter
        /// is public, so it can change after construction.
        /// </summary>
        private EffectsRackType _delayType;

        public SimpleDelaySmallScreenVm(EffectsRackType delType, bool valueAndUnitsTextStyledTogether = true) {
            DelayType = delType;
            _valueAndUnitsTextStyledTogether = valueAndUnitsTextStyledTogether;

            // Each assignment inside the array initializer yields the new instance, so one
            // expression both fills a property and adds that object as a child. The private
            // setters keep these references fixed afterwards.
            AddChildren(new UIFramework.ViewModel[]{Bpm = new BPMViewModel(),
                NoteValue = new EnumValueAssignerControlViewModel(),
                TempoLink = new LedSwitchAssignerControlViewModel(),
                DelayTimeTempo = new TempoButtonViewModel(),
                Mix = new DisplayStringAndRealValueViewModel(),
                DelayTime = new DisplayStringAndRealValueViewModel(),
                Feedback = new DisplayStringAndRealValueViewModel(),
                LowPass = new DisplayStringAndRealValueViewModel(),
                HighPass = new DisplayStringAndRealValueViewModel(),
                ModRate = new DisplayStringAndRealValueViewModel(),
                ModDepth = new DisplayStringAndRealValueViewModel()});
        }

        public BPMViewModel Bpm { get { return _bpm; } private set { _bpm = value; } }
        public EnumValueAssignerControlViewModel NoteValue { get { return _noteValue; } private set { _noteValue = value; } }
        public LedSwitchAssignerControlViewModel TempoLink { get { return _tempoLink; } private set { _tempoLink = value; } }
        public TempoButtonViewModel DelayTimeTempo { get { return _tempoDelayTime; } private set { _tempoDelayTime = value; } }
        public DisplayStringAndRealValueViewModel Mix { get { return _mix; } private set { _mix = value; } }
        public DisplayStringAndRealValueViewModel DelayTime { get { return _delayTime; } private set { _delayTime = value; } }
        public DisplayStringAndRealValueViewModel Feedback { get { return _feedback; } private set { _feedback = value; } }
        public DisplayStringAndRealValueViewModel LowPass { get { return _lowPass; } private set { _lowPass = value; } }
        public DisplayStringAndRealValueViewModel HighPass { get { return _hiPass; } private set { _hiPass = value; } }
        public DisplayStringAndRealValueViewModel ModRate { get { return _modRate; } private set { _modRate = value; } }
        public DisplayStringAndRealValueViewModel ModDepth { get { return _modDepth; } private set { _modDepth = value; } }
        public EffectsRackType DelayType { get { return _delayType; } set { _delayType = value; } }

        /// <summary>
        /// A constant relative path with backslash separators that does not vary with DelayType;
        /// ShortSimpleDelayImage differs only in the "-S-" variant of the file name.
        /// </summary>
        public string SimpleDelayImage { get { return @"Delay\EchoDelay\EchDel-L-57.png"; } }
        public string ShortSimpleDelayImage { get { return @"Delay\EchoDelay\EchDel-S-57.png"; } }

        public void LoadInScope(AssignerScope assignerScope) {
            Mix.LoadInScope(assignerScope, "Mix", "MixDisplay");
            DelayTime.LoadInScope(assignerScope, "DelayTime", "DelayTimeDisplay");
            Feedback.LoadInScope(assignerScope, "Feedback", "FeedbackDisplay");
            LowPass.LoadInScope(assignerScope, "LowPass", "LowPassDisplay");
            HighPass.LoadInScope(assignerScope, "HighPass", "HighPassDisplay");
            ModRate.LoadInScope(assignerScope, "ModRate", "ModRateDisplay");
            ModDepth.LoadInScope(assignerScope, "ModDepth", "ModDepthDisplay");

            // Runs after every LoadInScope call above, so the flag is set on the DisplayString of
            // a parameter that has already been loaded.
            Mix.DisplayString.InputTextIncludesUnits = _valueAndUnitsTextStyledTogether;
            DelayTime.DisplayString.InputTextIncludesUnits = _valueAndUnitsTextStyledTogether;
            Feedback.DisplayString.InputTextIncludesUnits = _valueAndUnitsTextStyledTogether;
            LowPass.DisplayString.InputTextIncludesUnits = _valueAndUnitsTextStyledTogether;
            HighPass.DisplayString.InputTextIncludesUnits = _valueAndUnitsTextStyledTogether;
            ModRate.DisplayString.InputTextIncludesUnits = _valueAndUnitsTextStyledTogether;
            ModDepth.DisplayString.InputTextIncludesUnits = _valueAndUnitsTextStyledTogether;

            // Keys are the control instances and values are their scope names. "BPM" does not
            // match the Bpm property name, so renaming a property does not change the scope name
            // it loads under.
            Extensions.BuildAssignerControls(assignerScope, new Dictionary<IBuildsAssignerControl, string>{
                {Bpm, "BPM"}, {NoteValue, "NoteValue"}, {TempoLink, "TempoLink"}, {DelayTimeTempo, "DelayTimeTempo"}});
        }
    }
}
