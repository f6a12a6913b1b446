/*
 * Builds the view model for a delay effect's eleven controls and binds them to an assigner scope
 * by name. The constructor creates each child, stores it in its property and passes all of them to
 * AddChildren. It then records the rack type. Unlike the small-screen variant, LoadInScope sends
 * every control, including the seven real-valued parameters, through one BuildAssignerControls
 * call, with no separate display names or units setting.
 */
using System.Collections.Generic;
using NetworkTypes;
using UIFramework;
using UIFramework.Assigner;

namespace ViewModel.Effects.Delay.SimpleDelay {
    public class SimpleDelayViewModel : ContainerViewModel, ILoadsInAssignerScope {
        /// <summary>
        /// Set only once, by the constructor, through the private setter.
        /// </summary>
        private EffectsRackType _effectType;

        private BPMViewModel _bpm;
        private EnumValueAssignerControlViewModel _noteValue;
        private LedSwitchAssignerControlViewModel _tempoLink;
        private TempoButtonViewModel _tempoDelayTime;
        /// <summary>
        /// These instances act both as children in AddChildren and as IBuildsAssignerControl keys
        /// in LoadInScope.
        /// </summary>
        private SelectableRealAssignerControlData _mix, _delayTime, _feedback, _lowPass, _hiPass;
        private SelectableRealAssignerControlData _modRate, _modDepth;

        public SimpleDelayViewModel(EffectsRackType effectsRackType) {
            // The array order here differs from the property order, with DelayTimeTempo and
            // TempoLink last, so children are added in this listed order.
            AddChildren(new UIFramework.ViewModel[]{Bpm = new BPMViewModel(),
                NoteValue = new EnumValueAssignerControlViewModel(), Mix = new SelectableRealAssignerControlData(),
                DelayTime = new SelectableRealAssignerControlData(), Feedback = new SelectableRealAssignerControlData(),
                LowPass = new SelectableRealAssignerControlData(), HighPass = new SelectableRealAssignerControlData(),
                ModRate = new SelectableRealAssignerControlData(), ModDepth = new SelectableRealAssignerControlData(),
                DelayTimeTempo = new TempoButtonViewModel(), TempoLink = new LedSwitchAssignerControlViewModel()
            });

            // Assigned only after AddChildren returns, so EffectType still holds its default value
            // while the children are being added.
            EffectType = effectsRackType;
        }

        public EffectsRackType EffectType { get { return _effectType; } private set { _effectType = value; } }
        public BPMViewModel Bpm { get { return _bpm; } private set { _bpm = value; } }
        public EnumValueAssignerControlViewModel NoteValue { get { return _noteValue; } private set { _noteValue = value; } }
        public LedSwitchAssignerControlViewModel TempoLink { get { return _tempoLink; } private set { _tempoLink = value; } }
        public TempoButtonViewModel DelayTimeTempo { get { return _tempoDelayTime; } private set { _tempoDelayTime = value; } }
        public SelectableRealAssignerControlData Mix { get { return _mix; } private set { _mix = value; } }
        public SelectableRealAssignerControlData DelayTime { get { return _delayTime; } private set { _delayTime = value; } }
        public SelectableRealAssignerControlData Feedback { get { return _feedback; } private set { _feedback = value; } }
        public SelectableRealAssignerControlData LowPass { get { return _lowPass; } private set { _lowPass = value; } }
        public SelectableRealAssignerControlData HighPass { get { return _hiPass; } private set { _hiPass = value; } }
        public SelectableRealAssignerControlData ModRate { get { return _modRate; } private set { _modRate = value; } }
        public SelectableRealAssignerControlData ModDepth { get { return _modDepth; } private set { _modDepth = value; } }

        public void LoadInScope(AssignerScope assignerScope) {
            // The collection initializer calls Dictionary.Add, so listing one control twice would
            // throw ArgumentException. The names equal the property names except "BPM" for Bpm.
            Extensions.BuildAssignerControls(assignerScope, new Dictionary<IBuildsAssignerControl, string>{
                {Bpm, "BPM"}, {NoteValue, "NoteValue"}, {Mix, "Mix"}, {DelayTime, "DelayTime"}, {Feedback, "Feedback"}, {LowPass, "LowPass"},
                {HighPass, "HighPass"}, {ModRate, "ModRate"}, {ModDepth, "ModDepth"}, {DelayTimeTempo, "DelayTimeTempo"}, {TempoLink, "TempoLink"}});
        }
    }
}
