/*
 * Builds the view model for a loudness meter effect as a tree of child view models: a core set of
 * meters and transport controls is always created, and settings, history and histogram groups are
 * added only when the matching constructor flag is set. Each child is created inside the
 * AddChildren argument list, so the property is set and the same instance is registered in one
 * step. LoadInScope later passes the children to an assigner scope under fixed string names, and
 * it relies on the stored settings flag to match what the constructor built. Four toggle commands,
 * created only with the history display, flip paired booleans that choose which momentary or
 * short-term history view is visible.
 */
using System;
using AttachedCommandBehavior;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System.Windows.Input;

namespace PRIRORA.ViewModel.Effects.Tools.LoudnessMeter
{
    public class LoudnessMeterViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        #region Member Variables

        /// <summary>
        /// Kept after construction because LoadInScope must know whether the settings children
        /// exist; the history and histogram flags are only read in the constructor and are not
        /// stored.
        /// </summary>
        private readonly bool _hasSettingsDisplay;
        private string _bannerImageFileName;
        private bool _displayRecentHistoryM;
        private bool _displayRecentHistoryS;
        private bool _displayMacroHistoryM;
        private bool _displayMacroHistoryS;
        private ICommand _recentHistoryMPress;
        private ICommand _recentHistorySPress;
        private ICommand _macroHistoryMPress;
        private ICommand _macroHistorySPress;
        private MeterViewModel _momentaryPower;
        private MeterViewModel _shortTermPower;
        private MeterViewModel _peakMomentaryPower;
        private MeterViewModel _peakShortTermPower;
        private MeterViewModel _integratedPower;
        private MeterViewModel _loudnessRange;
        private MeterViewModel _loudnessRangeMin;
        private MeterViewModel _loudnessRangeMax;
        private TimerMeterViewModel _timer;
        private GenericEnumValueNameAssignerControlViewModel _mode;
        private LedSwitchAssignerControlViewModel _start;
        private LedSwitchAssignerControlViewModel _stop;
        private LedSwitchAssignerControlViewModel _reset;
        private LoudnessMeterSettingsAssignerControlViewModel _settings;
        private LedSwitchAssignerControlViewModel _globalControl;
        private LedSwitchAssignerControlViewModel _edit;
        private ValueDisplayStringViewModel _targetLoudness;
        private ValueDisplayStringViewModel _targetVariance;
        private ValueDisplayStringViewModel _liRelativeThreshold;
        private ValueDisplayStringViewModel _lraRelativeThreshold;
        private GenericEnumValueNameAssignerControlViewModel _displayMode;
        private GenericEnumValueNameAssignerControlViewModel _unitsStyle;
        private GenericEnumValueNameAssignerControlViewModel _scaleMax;
        private LoudnessMeterHistoryViewModel _momentaryHistory;
        private LoudnessMeterHistoryViewModel _shortTermHistory;
        private LoudnessRangeHistogramViewModel _lraHistogram;

        #endregion

        #region Constructors

        /// <summary>
        /// Children of an optional group stay null when its flag is false, so views and callers
        /// must allow for null Edit, TargetLoudness, MomentaryHistory, LraHistogram and the four
        /// history commands.
        /// </summary>
        public LoudnessMeterViewModel(bool hasSettingsDisplay = false, 
            bool hasHistoryDisplay = false,
            bool hasHistogramDisplay = false,
            string bannerImageFileName = "")
        {
            // An omitted banner name gives an empty string, not null.
            BannerImageFileName = bannerImageFileName;
            _hasSettingsDisplay = hasSettingsDisplay;
            
            // The core group is built in every case, including by the parameterless constructor.
            AddChildren(
                MomentaryPower = new MeterViewModel(),
                ShortTermPower = new MeterViewModel(),
                PeakMomentaryPower = new MeterViewModel(),
                PeakShortTermPower = new MeterViewModel(),
                IntegratedPower = new MeterViewModel(),
                LoudnessRange = new MeterViewModel(),
                LoudnessRangeMin = new MeterViewModel(),
                LoudnessRangeMax = new MeterViewModel(),
                Timer = new TimerMeterViewModel(),
                Mode = new GenericEnumValueNameAssignerControlViewModel(),
                Start = new LedSwitchAssignerControlViewModel(),
                Stop = new LedSwitchAssignerControlViewModel(),
                Reset = new LedSwitchAssignerControlViewModel(),
                Settings = new LoudnessMeterSettingsAssignerControlViewModel(),
                GlobalControl = new LedSwitchAssignerControlViewModel());

            // This check must stay in step with the one in LoadInScope, because the settings
            // children are created only here.
            if (_hasSettingsDisplay)
            {
                AddChildren(
                    Edit = new LedSwitchAssignerControlViewModel(),
                    TargetLoudness = new ValueDisplayStringViewModel(),
                    TargetVariance = new ValueDisplayStringViewModel(),
                    LiRelativeThreshold = new ValueDisplayStringViewModel(),
                    LraRelativeThreshold = new ValueDisplayStringViewModel(),
                    DisplayMode = new GenericEnumValueNameAssignerControlViewModel(),
                    UnitsStyle = new GenericEnumValueNameAssignerControlViewModel(),
                    ScaleMax = new GenericEnumValueNameAssignerControlViewModel());
            }

            if (hasHistoryDisplay)
            {
                AddChildren(
                    MomentaryHistory = new LoudnessMeterHistoryViewModel(LoudnessMeterHistoryBuffersViewModel.Type.Momentary),
                    ShortTermHistory = new LoudnessMeterHistoryViewModel(LoudnessMeterHistoryBuffersViewModel.Type.ShortTerm));

                // Without this call the four history Press commands stay null.
                CreateHistoryCommands();
                // Both history pairs start with the momentary view shown and the short-term view
                // hidden; these setters run before any binding exists, so their change
                // notifications have no listener yet.
                DisplayRecentHistoryM = true;
                DisplayRecentHistoryS = false;
                DisplayMacroHistoryM = true;
                DisplayMacroHistoryS = false;
            }

            // LoudnessRangeMin and LoudnessRangeMax are set by the first AddChildren call above,
            // so the histogram receives the same two meter instances that the view model exposes;
            // moving this block above that call would pass nulls.
            if (hasHistogramDisplay)
            {
                AddChildren(
                    LraHistogram = new LoudnessRangeHistogramViewModel(LoudnessRangeMin, LoudnessRangeMax)
                    );
            }
        }

        /// <summary>
        /// Chains to the main constructor with all three flags false and the default empty banner
        /// name, giving only the core group.
        /// </summary>
        public LoudnessMeterViewModel() : this(false, false, false)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// A fixed value, so this view model always reports itself as the loudness meter rack type.
        /// </summary>
        public EffectsRackType EffectType
        {
            get { return EffectsRackType.LoudnessMeter; }
        }

        public string BannerImageFileName
        {
            get { return _bannerImageFileName; }
            private set { _bannerImageFileName = value; }
        }

        /// <summary>
        /// The four Press commands are set once by CreateHistoryCommands and are null when the
        /// history display is off.
        /// </summary>
        public ICommand RecentHistoryMPress
        {
            get { return _recentHistoryMPress; }
            private set { _recentHistoryMPress = value; }
        }

        public ICommand RecentHistorySPress
        {
            get { return _recentHistorySPress; }
            private set { _recentHistorySPress = value; }
        }

        public ICommand MacroHistoryMPress
        {
            get { return _macroHistoryMPress; }
            private set { _macroHistoryMPress = value; }
        }
        
        public ICommand MacroHistorySPress
        {
            get { return _macroHistorySPress; }
            private set { _macroHistorySPress = value; }
        }

        public MeterViewModel MomentaryPower
        {
            get { return _momentaryPower; }
            private set { _momentaryPower = value; }
        }

        public MeterViewModel ShortTermPower
        {
            get { return _shortTermPower; }
            private set { _shortTermPower = value; }
        }

        public MeterViewModel PeakMomentaryPower
        {
            get { return _peakMomentaryPower; }
            private set { _peakMomentaryPower = value; }
        }

        public MeterViewModel PeakShortTermPower
        {
            get { return _peakShortTermPower; }
            private set { _peakShortTermPower = value; }
        }

        public MeterViewModel IntegratedPower
        {
            get { return _integratedPower; }
            private set { _integratedPower = value; }
        }

        public MeterViewModel LoudnessRange
        {
            get { return _loudnessRange; }
            private set { _loudnessRange = value; }
        }

        public MeterViewModel LoudnessRangeMin
        {
            get { return _loudnessRangeMin; }
            private set { _loudnessRangeMin = value; }
        }

        public MeterViewModel LoudnessRangeMax
        {
            get { return _loudnessRangeMax; }
            private set { _loudnessRangeMax = value; }
        }

        public TimerMeterViewModel Timer
        {
            get { return _timer; }
            private set { _timer = value; }
        }

        public GenericEnumValueNameAssignerControlViewModel Mode
        {
            get { return _mode; }
            private set { _mode = value; }
        }

        public LedSwitchAssignerControlViewModel Start
        {
            get { return _start; }
            private set { _start = value; }
        }

        public LedSwitchAssignerControlViewModel Stop
        {
            get { return _stop; }
            private set { _stop = value; }
        }

        public LedSwitchAssignerControlViewModel Reset
        {
            get { return _reset; }
            private set { _reset = value; }
        }

        public LoudnessMeterSettingsAssignerControlViewModel Settings
        {
            get { return _settings; }
            private set { _settings = value; }
        }

        public LedSwitchAssignerControlViewModel GlobalControl
        {
            get { return _globalControl; }
            private set { _globalControl = value; }
        }
        
        /// <summary>
        /// This property and the seven after it are non-null only when the settings display flag
        /// was true.
        /// </summary>
        public LedSwitchAssignerControlViewModel Edit
        {
            get { return _edit; }
            private set { _edit = value; }
        }

        public ValueDisplayStringViewModel TargetLoudness
        {
            get { return _targetLoudness; }
            private set { _targetLoudness = value; }
        }

        public ValueDisplayStringViewModel TargetVariance
        {
            get { return _targetVariance; }
            private set { _targetVariance = value; }
        }

        public ValueDisplayStringViewModel LiRelativeThreshold
        {
            get { return _liRelativeThreshold; }
            private set { _liRelativeThreshold = value; }
        }

        public ValueDisplayStringViewModel LraRelativeThreshold
        {
            get { return _lraRelativeThreshold; }
            private set { _lraRelativeThreshold = value; }
        }

        public GenericEnumValueNameAssignerControlViewModel DisplayMode
        {
            get { return _displayMode; }
            private set { _displayMode = value; }
        }

        public GenericEnumValueNameAssignerControlViewModel UnitsStyle
        {
            get { return _unitsStyle; }
            private set { _unitsStyle = value; }
        }

        public GenericEnumValueNameAssignerControlViewModel ScaleMax
        {
            get { return _scaleMax; }
            private set { _scaleMax = value; }
        }

        /// <summary>
        /// This property and the next one are non-null only when the history display flag was true.
        /// </summary>
        public LoudnessMeterHistoryViewModel MomentaryHistory
        {
            get { return _momentaryHistory; }
            private set { _momentaryHistory = value; }
        }

        public LoudnessMeterHistoryViewModel ShortTermHistory
        {
            get { return _shortTermHistory; }
            private set { _shortTermHistory = value; }
        }

        /// <summary>
        /// Non-null only when the histogram flag was true; it is fed by the LoudnessRangeMin and
        /// LoudnessRangeMax meters.
        /// </summary>
        public LoudnessRangeHistogramViewModel LraHistogram
        {
            get { return _lraHistogram; }
            private set { _lraHistogram = value; }
        }

        /// <summary>
        /// All four display setters return early on an unchanged value, so a toggle that sets a
        /// flag to its current value raises no property change.
        /// </summary>
        public bool DisplayRecentHistoryM
        {
            get { return _displayRecentHistoryM; }
            set
            {
                if (_displayRecentHistoryM == value) return;

                _displayRecentHistoryM = value;
                OnPropertyChanged("DisplayRecentHistoryM");
            }
        }

        public bool DisplayRecentHistoryS
        {
            get { return _displayRecentHistoryS; }
            set
            {
                if (_displayRecentHistoryS == value) return;

                _displayRecentHistoryS = value;
                OnPropertyChanged("DisplayRecentHistoryS");
            }
        }

        public bool DisplayMacroHistoryM
        {
            get { return _displayMacroHistoryM; }
            set
            {
                if (_displayMacroHistoryM == value) return;

                _displayMacroHistoryM = value;
                OnPropertyChanged("DisplayMacroHistoryM");
            }
        }
        
        public bool DisplayMacroHistoryS
        {
            get { return _displayMacroHistoryS; }
            set
            {
                if (_displayMacroHistoryS == value) return;

                _displayMacroHistoryS = value;
                OnPropertyChanged("DisplayMacroHistoryS");
            }
        }

        #endregion

        /// <summary>
        /// Each command wraps one of the private toggle methods below; no CanExecute logic is set
        /// here.
        /// </summary>
        private void CreateHistoryCommands()
        {
            RecentHistoryMPress = new SimpleCommand { ExecuteDelegate = ToggleRecentHistoryM };
            RecentHistorySPress = new SimpleCommand { ExecuteDelegate = ToggleRecentHistoryS };
            MacroHistoryMPress = new SimpleCommand { ExecuteDelegate = ToggleMacroHistoryM };
            MacroHistorySPress = new SimpleCommand { ExecuteDelegate = ToggleMacroHistoryS };
        }

        #region ILoadsInAssignerScope

        /// <summary>
        /// Load the Loudness Meter's sub-viewmodels into the assigner scope.
        /// </summary>
        /// <param name="assignerScope"></param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Scoped children are loaded before the named assigner controls are built.
            LoadAllScopedChildren(assignerScope);

            // The dictionary keys are the child instances, so every key must be non-null and
            // distinct, or the collection initializer throws; the string is the name each control
            // is built under.
            assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
            {
                { MomentaryPower, "MomentaryPower" },
                { ShortTermPower, "ShortTermPower" },
                { PeakMomentaryPower, "PeakMomentaryPower" },
                { PeakShortTermPower, "PeakShortTermPower" },
                { IntegratedPower, "IntegratedPower" },
                { LoudnessRange, "LoudnessRange" },
                { LoudnessRangeMin, "LoudnessRangeMin" },
                { LoudnessRangeMax, "LoudnessRangeMax" },
                { Mode, "Mode" },
                { Start, "Start" },
                { Stop, "Stop" },
                { Reset, "Reset" },
                { Settings, "Settings" },
                { GlobalControl, "GlobalControl" },
            });

            // Edit and the other settings children are null when the flag is false, and adding a
            // null key to a Dictionary throws ArgumentNullException, so this guard must mirror the
            // constructor's.
            if (_hasSettingsDisplay)
            {
                assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                {
                    { Edit, "Edit" },
                    { TargetLoudness, "TargetLoudness" },
                    { TargetVariance, "TargetVariance" },
                    { LiRelativeThreshold, "LiRelativeThreshold" },
                    { LraRelativeThreshold, "LraRelativeThreshold" },
                    { DisplayMode, "DisplayMode" },
                    { UnitsStyle, "UnitsStyle" },
                    { ScaleMax, "ScaleMax" },
                });
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Keeps at least one recent history view on: turning M off forces S on. Turning M on
        /// leaves S as it was, so both can be shown. From M true and S false, a press gives M false
        /// and S true; a second press gives M true with S still true.
        /// </summary>
        private void ToggleRecentHistoryM(object parameter)
        {
            DisplayRecentHistoryM = !DisplayRecentHistoryM;

            if (!DisplayRecentHistoryM)
            {
                DisplayRecentHistoryS = true;
            }
        }

        /// <summary>
        /// The mirror of ToggleRecentHistoryM: turning S off forces M on, and turning S on leaves M
        /// unchanged. From M true and S false, a press gives S true and M still true.
        /// </summary>
        private void ToggleRecentHistoryS(object parameter)
        {
            DisplayRecentHistoryS = !DisplayRecentHistoryS;

            if (!DisplayRecentHistoryS)
            {
                DisplayRecentHistoryM = true;
            }
        }

        /// <summary>
        /// Makes the macro views exclusive: after this call S is always the opposite of M. From M
        /// true and S false, a press gives M false and S true.
        /// </summary>
        private void ToggleMacroHistoryM(object parameter)
        {
            DisplayMacroHistoryM = !DisplayMacroHistoryM;

            DisplayMacroHistoryS = !DisplayMacroHistoryM;
        }

        /// <summary>
        /// The mirror of ToggleMacroHistoryM: M is set to the opposite of the new S. From M true
        /// and S false, a press gives S true and M false, so exactly one macro view is shown.
        /// </summary>
        private void ToggleMacroHistoryS(object parameter)
        {
            DisplayMacroHistoryS = !DisplayMacroHistoryS;

            DisplayMacroHistoryM = !DisplayMacroHistoryS;
        }

        #endregion
    }
}
