/*
 * Assembles the view model for the auto BPM effect from child control view models: five LED
 * switches, five selectable real-valued controls, two BPM displays, an enum control and a meter,
 * with five label displays added on request. The constructor creates every child and registers it
 * through AddChildren. LoadInScope then binds the children to an AssignerScope by handing it
 * dictionaries that map each child to a string name. Two constructor flags are stored and read
 * again in LoadInScope: one decides whether the label children exist and get bound, and the other
 * decides whether each real-valued control is bound whole or only through its RealValueViewModel.
 */
namespace PRIRORA.ViewModel.Effects.Tools
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.ViewModel.Effects.Delay;

    /// <summary>
    /// Acts as the loader for its own children: the scope calls LoadInScope, and the instance
    /// supplies the control-to-name pairs.
    /// </summary>
    public class AutoBpmViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Read in both the constructor and LoadInScope, and kept readonly so both places see the
        /// same value; labels are bound only when they were created.
        /// </summary>
        private readonly bool makeLabelViewModels;
        /// <summary>
        /// Chooses which object is bound for each real-valued control: the
        /// SelectableRealAssignerControlData itself when true, or only its RealValueViewModel when
        /// false.
        /// </summary>
        private readonly bool loadSelectViewModels;
        private LedSwitchAssignerControlViewModel simplePercussiveSignal;
        private LedSwitchAssignerControlViewModel complexSignal;
        private LedSwitchAssignerControlViewModel pause;
        private LedSwitchAssignerControlViewModel solo;
        private LedSwitchAssignerControlViewModel filtersIn;
        private SelectableRealAssignerControlData hpfFreq;
        /// <summary>
        /// This and the other label fields remain null unless makeLabelViewModels was true at
        /// construction.
        /// </summary>
        private LabelDisplayViewModel hpfFreqLabel;
        private SelectableRealAssignerControlData lpfFreq;
        private LabelDisplayViewModel lpfFreqLabel;
        private SelectableRealAssignerControlData sensitivity;
        private LabelDisplayViewModel sensitivityLabel;
        private SelectableRealAssignerControlData minBpm;
        private LabelDisplayViewModel minBpmLabel;
        private SelectableRealAssignerControlData maxBpm;
        private LabelDisplayViewModel maxBpmLabel;
        private BPMViewModel linkedBpm;
        private BPMViewModel detectedBpm;
        private EnumValueAssignerControlViewModel note;
        private MeterViewModel beatMeter;

        /// <summary>
        /// With the default arguments, no labels are created and each selectable real control is
        /// bound as a whole.
        /// </summary>
        public AutoBpmViewModel(bool makeLabelViewModels = false, bool loadSelectViewModels = true)
        {
            this.makeLabelViewModels = makeLabelViewModels;
            this.loadSelectViewModels = loadSelectViewModels;

            // Each argument assigns a property and passes the new instance on, so every child is
            // stored and registered in one expression.
            this.AddChildren(
                this.SimplePercussiveSignal = new LedSwitchAssignerControlViewModel(),
                this.ComplexSignal = new LedSwitchAssignerControlViewModel(),
                this.Pause = new LedSwitchAssignerControlViewModel(),
                this.Solo = new LedSwitchAssignerControlViewModel(),
                this.FiltersIn = new LedSwitchAssignerControlViewModel(),
                this.HpfFreq = new SelectableRealAssignerControlData(),
                this.LpfFreq = new SelectableRealAssignerControlData(),
                this.Sensitivity = new SelectableRealAssignerControlData(),
                this.MinBpm = new SelectableRealAssignerControlData(),
                this.MaxBpm = new SelectableRealAssignerControlData(),
                this.LinkedBpm = new BPMViewModel(),
                this.DetectedBpm = new BPMViewModel(),
                this.Note = new EnumValueAssignerControlViewModel(),
                this.BeatMeter = new MeterViewModel());

            // The label children are created and registered only here, so their properties stay
            // null otherwise.
            if (this.makeLabelViewModels)
            {
                this.AddChildren(
                    this.HpfFreqLabel = new LabelDisplayViewModel(),
                    this.LpfFreqLabel = new LabelDisplayViewModel(),
                    this.SensitivityLabel = new LabelDisplayViewModel(),
                    this.MinBpmLabel = new LabelDisplayViewModel(),
                    this.MaxBpmLabel = new LabelDisplayViewModel());
            }
        }

        /// <summary>
        /// A fixed value that identifies this view model as the auto BPM effect, whatever state it
        /// is in.
        /// </summary>
        public EffectsRackType EffectType => EffectsRackType.AutoBpm;

        /// <summary>
        /// Every child property has a private setter and is assigned only in the constructor, so
        /// the instances bound in LoadInScope are the ones registered as children.
        /// </summary>
        public LedSwitchAssignerControlViewModel SimplePercussiveSignal
        {
            get => this.simplePercussiveSignal;
            private set => this.simplePercussiveSignal = value;
        }

        public LedSwitchAssignerControlViewModel ComplexSignal
        {
            get => this.complexSignal;
            private set => this.complexSignal = value;
        }

        public LedSwitchAssignerControlViewModel Pause
        {
            get => this.pause;
            private set => this.pause = value;
        }

        public LedSwitchAssignerControlViewModel Solo
        {
            get => this.solo;
            private set => this.solo = value;
        }

        public LedSwitchAssignerControlViewModel FiltersIn
        {
            get => this.filtersIn;
            private set => this.filtersIn = value;
        }

        public SelectableRealAssignerControlData HpfFreq
        {
            get => this.hpfFreq;
            private set => this.hpfFreq = value;
        }

        /// <summary>
        /// Null when the view model was built without labels; callers must check
        /// makeLabelViewModels-style configuration before use.
        /// </summary>
        public LabelDisplayViewModel HpfFreqLabel
        {
            get => this.hpfFreqLabel;
            private set => this.hpfFreqLabel = value;
        }

        public SelectableRealAssignerControlData LpfFreq
        {
            get => this.lpfFreq;
            private set => this.lpfFreq = value;
        }

        public LabelDisplayViewModel LpfFreqLabel
        {
            get => this.lpfFreqLabel;
            private set => this.lpfFreqLabel = value;
        }

        public SelectableRealAssignerControlData Sensitivity
        {
            get => this.sensitivity;
            private set => this.sensitivity = value;
        }

        public LabelDisplayViewModel SensitivityLabel
        {
            get => this.sensitivityLabel;
            private set => this.sensitivityLabel = value;
        }

        public SelectableRealAssignerControlData MinBpm
        {
            get => this.minBpm;
            private set => this.minBpm = value;
        }

        public LabelDisplayViewModel MinBpmLabel
        {
            get => this.minBpmLabel;
            private set => this.minBpmLabel = value;
        }

        public SelectableRealAssignerControlData MaxBpm
        {
            get => this.maxBpm;
            private set => this.maxBpm = value;
        }

        public LabelDisplayViewModel MaxBpmLabel
        {
            get => this.maxBpmLabel;
            private set => this.maxBpmLabel = value;
        }

        public BPMViewModel LinkedBpm
        {
            get => this.linkedBpm;
            private set => this.linkedBpm = value;
        }

        public BPMViewModel DetectedBpm
        {
            get => this.detectedBpm;
            private set => this.detectedBpm = value;
        }

        public EnumValueAssignerControlViewModel Note
        {
            get => this.note;
            private set => this.note = value;
        }

        public MeterViewModel BeatMeter
        {
            get => this.beatMeter;
            private set => this.beatMeter = value;
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each key is a child instance, and each value is the name it is bound under in the
            // scope.
            var buildControlsParams = new Dictionary<IBuildsAssignerControl, string>
            {
                { this.SimplePercussiveSignal, "SimplePercussiveSignal" },
                { this.ComplexSignal, "ComplexSignal" },
                { this.Pause, "Pause" },
                { this.Solo, "Solo" },
                { this.FiltersIn, "FiltersIn" },
                { this.LinkedBpm, "LinkedBpm" },
                { this.DetectedBpm, "DetectedBpm" },
                { this.Note, "Note" },
                { this.BeatMeter, "BeatMeter" }
            };

            // The first binding pass covers the switches, both BPM displays, the note selector and
            // the beat meter, none of which depend on either flag.
            assignerScope.BuildAssignerControls(buildControlsParams);

            // Typed by the concrete class so that the same five name pairs can be projected two
            // ways below, either the control itself or its inner RealValueViewModel.
            var realBuildControlParams = new Dictionary<SelectableRealAssignerControlData, string>
            {
                { this.HpfFreq, "HpfFreq" },
                { this.LpfFreq, "LpfFreq" },
                { this.Sensitivity, "Sensitivity" },
                { this.MinBpm, "MinBpm" },
                { this.MaxBpm, "MaxBpm" }
            };

            if (this.loadSelectViewModels)
            {
                // ToDictionary builds a new Dictionary keyed by IBuildsAssignerControl, because a
                // Dictionary with SelectableRealAssignerControlData keys cannot be passed where
                // IBuildsAssignerControl keys are expected.
                assignerScope.BuildAssignerControls(
                    realBuildControlParams.ToDictionary(
                        entry => (IBuildsAssignerControl)entry.Key,
                        entry => entry.Value));
            }
            else
            {
                // The inner RealValueViewModel is bound under the outer name; for example,
                // "HpfFreq" maps to HpfFreq.RealValueViewModel rather than to HpfFreq itself.
                assignerScope.BuildAssignerControls(
                    realBuildControlParams.ToDictionary(
                        entry => (IBuildsAssignerControl)entry.Key.RealValueViewModel,
                        entry => entry.Value));
            }

            // The guard matches the constructor, so null label properties never become dictionary
            // keys, which a Dictionary would reject with an exception.
            if (this.makeLabelViewModels)
            {
                // The labels are bound under their control's name plus "Label", for example
                // "MinBpmLabel" for MinBpmLabel.
                assignerScope.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>
                    {
                        { this.HpfFreqLabel, "HpfFreqLabel" },
                        { this.LpfFreqLabel, "LpfFreqLabel" },
                        { this.SensitivityLabel, "SensitivityLabel" },
                        { this.MinBpmLabel, "MinBpmLabel" },
                        { this.MaxBpmLabel, "MaxBpmLabel" }
                    });
            }
        }
    }
}
