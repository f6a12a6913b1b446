/*
 * Builds six signal meters and six peak-hold meters and pairs them by index into MeterBar entries,
 * which also share the single release and target controls. Label and value-display children are
 * created only when the constructor flags ask for them, and LoadInScope binds only the ones that
 * exist, followed by indexed names for each meter. Each signal meter's OutputValidityChanged event
 * triggers a recount of valid meters, which is published through NumActiveMeterBars.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System.Collections.ObjectModel;
using System.Linq;

namespace PRIRORA.ViewModel.Effects.Tools
{
    /// <summary>
    ///     'True Peak Meter' effects rack.
    /// </summary>
    public class TruePeakMeterViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        #region Fields

        /// <summary>
        /// Sets the length of both meter arrays and of MeterBars, and the index suffixes 0 to 5
        /// used in LoadInScope.
        /// </summary>
        public const int NumMeters = 6;

        /// <summary>
        /// Signal meters; only these are counted by UpdateNumActiveMeterBars.
        /// </summary>
        private readonly MeterViewModel[] meterViewModels;
        /// <summary>
        /// Peak-hold meters, matched to signal meters by array index.
        /// </summary>
        private readonly MeterViewModel[] peakHoldMeterViewModels;
        private string bannerImageFileName;
        private int numActiveMeterBars;
        private ValueDisplayStringViewModel releaseValueDisplayString;
        private RealAssignerControlViewModel releaseReal;
        private LabelDisplayViewModel releaseLabel;
        private ValueDisplayStringViewModel targetValueDisplayString;
        private RealAssignerControlViewModel targetReal;
        private LabelDisplayViewModel targetLabel;
        private LedSwitchAssignerControlViewModel resetPeakHold;

        #endregion

        #region Constructor

        /// <summary>
        ///     Constructor.
        /// </summary>        
        public TruePeakMeterViewModel(bool makeLabelViewModels = false, bool makeValueDisplayStringViewModels = false, string bannerImageFileName = "")
        {
            BannerImageFileName = bannerImageFileName;

            AddChildren(
                ReleaseReal = new RealAssignerControlViewModel(),
                TargetReal = new RealAssignerControlViewModel(),
                ResetPeakHold = new LedSwitchAssignerControlViewModel());

            // When false, ReleaseLabel and TargetLabel stay null, which LoadInScope checks before
            // binding them.
            if (makeLabelViewModels)
            {
                AddChildren(
                    ReleaseLabel = new LabelDisplayViewModel(),
                    TargetLabel = new LabelDisplayViewModel());
            }

            if (makeValueDisplayStringViewModels)
            {
                AddChildren(
                    ReleaseValueDisplayString = new ValueDisplayStringViewModel(),
                    TargetValueDisplayString = new ValueDisplayStringViewModel());
            }

            // Both arrays and ReleaseReal/TargetReal must exist before CreateMeterBars runs,
            // because it indexes the arrays and copies the control references into each bar at
            // that moment.
            AddChildren(meterViewModels = CreateMeterViewModels());
            AddChildren(peakHoldMeterViewModels = CreateMeterViewModels());

            CreateMeterBars();

            // Register for changes
            foreach (var meterViewModel in meterViewModels)
            {
                // Only signal meters are subscribed, so validity changes on peak-hold meters never
                // affect the count.
                meterViewModel.OutputValidityChanged += OnMeterOutputValidityChanged;
            }

            // Initial count after subscribing, so the property reflects the meters' state at
            // construction instead of staying at its default of 0.
            UpdateNumActiveMeterBars();
        }

        /// <summary>
        /// Uses every default: no labels, no value displays and an empty banner name.
        /// </summary>
        public TruePeakMeterViewModel() : this(false, false, "")
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Positions for text labels, ascending from -60 to 3; each of the 13 values also appears
        /// in ScaleLineMarkerValues.
        /// </summary>
        public static readonly double[] ScaleTextLabelValues = new[]
        {
            -60.0,
            -40.0,
            -36.0,
            -28.0,
            -21.0,
            -18.0,
            -15.0,
            -12.0,
            -9.0,
            -6.0,
            -3.0,
            0.0,
            3.0
        };

        /// <summary>
        /// Positions for the 17 scale line markers, ascending, including intermediate steps such as
        /// -50 and -24.5 that have no text label.
        /// </summary>
        public static readonly double[] ScaleLineMarkerValues = new[]
        {
            -60.0,
            -50.0,
            -40.0,
            -38.0,
            -36.0,
            -32.0,
            -28.0,
            -24.5,
            -21.0,
            -18.0,
            -15.0,
            -12.0,
            -9.0,
            -6.0,
            -3.0,
            0.0,
            3.0
        };

        /// <summary>
        ///     The type of effects rack this is.
        /// </summary>
        public EffectsRackType EffectType => EffectsRackType.TruePeakMeter;

        /// <summary>
        /// The image file name to use for the banner.
        /// </summary>
        public string BannerImageFileName
        {
            get => bannerImageFileName;
            private set => bannerImageFileName = value;
        }

        public ValueDisplayStringViewModel ReleaseValueDisplayString
        {
            get => releaseValueDisplayString;
            private set => releaseValueDisplayString = value;
        }

        public RealAssignerControlViewModel ReleaseReal
        {
            get => releaseReal;
            private set => releaseReal = value;
        }

        public LabelDisplayViewModel ReleaseLabel
        {
            get => releaseLabel;
            private set => releaseLabel = value;
        }

        public ValueDisplayStringViewModel TargetValueDisplayString
        {
            get => targetValueDisplayString;
            private set => targetValueDisplayString = value;
        }

        public RealAssignerControlViewModel TargetReal
        {
            get => targetReal;
            private set => targetReal = value;
        }

        public LabelDisplayViewModel TargetLabel
        {
            get => targetLabel;
            private set => targetLabel = value;
        }

        public LedSwitchAssignerControlViewModel ResetPeakHold
        {
            get => resetPeakHold;
            private set => resetPeakHold = value;
        }

        /// <summary>
        /// Assigned once in the constructor; the wrapped collection is not kept, so its six bars
        /// are fixed.
        /// </summary>
        public ReadOnlyObservableCollection<MeterBar> MeterBars { get; private set; }

        /// <summary>
        ///     The number of meter bars currently receiving valid data.
        /// </summary>
        public int NumActiveMeterBars
        {
            get => numActiveMeterBars;
            set
            {
                // If a recount yields the same number, no PropertyChanged is raised.
                if (numActiveMeterBars != value)
                {
                    numActiveMeterBars = value;
                    OnPropertyChanged(nameof(NumActiveMeterBars));
                }
            }
        }

        #endregion

        #region Private methods

        private MeterViewModel[] CreateMeterViewModels()
        {
            // Each call returns six new, distinct instances, so the two arrays never share a
            // meter.
            return Enumerable.Range(0, NumMeters).Select(_ => new MeterViewModel()).ToArray();
        }

        private void CreateMeterBars()
        {
            // Bar j holds meterViewModels[j] and peakHoldMeterViewModels[j]; all six bars point to
            // the same ReleaseReal and TargetReal objects, so changing either control affects
            // every bar.
            MeterBars = new ReadOnlyObservableCollection<MeterBar>(
               new ObservableCollection<MeterBar>(Enumerable.Range(0, NumMeters).Select(j => new MeterBar
               {
                   SignalMeter = meterViewModels[j],
                   PeakHoldMeter = peakHoldMeterViewModels[j],
                   ReleaseReal = ReleaseReal,
                   TargetReal = TargetReal,
               })));
        }

        private void UpdateNumActiveMeterBars()
        {
            // Counts meters whose OutputValid equals OutputValidity.OutputValid; for example,
            // meters 0 to 3 valid and 4 and 5 not gives 4.
            NumActiveMeterBars = meterViewModels.Count(viewModel => viewModel.OutputValid == OutputValidity.OutputValid);
        }

        /// <summary>
        /// Sender and arguments are ignored; every event recounts all six meters.
        /// </summary>
        private void OnMeterOutputValidityChanged(object sender, System.EventArgs e)
        {
            // Only trigger recalculation of number of bars, without recreating the complete set
            UpdateNumActiveMeterBars();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Loads the rack in the scope of the given node in the network
        /// </summary>
        /// <param name="assignerScope"></param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // These three controls are always created, so they are bound unconditionally.
            assignerScope.BuildAssignerControls(new()
            {
                {ReleaseReal, "ReleaseReal"},
                {TargetReal, "TargetReal"},
                {ResetPeakHold, "ResetPeakHold"}
            });

            // Null only when the constructor ran without makeLabelViewModels.
            if (ReleaseLabel != null)
            {
                assignerScope.BuildAssignerControl(ReleaseLabel, "ReleaseLabel");
            }

            // Null only when the constructor ran without makeValueDisplayStringViewModels.
            if (ReleaseValueDisplayString != null)
            {
                assignerScope.BuildAssignerControl(ReleaseValueDisplayString, "ReleaseValueDisplayString");
            }

            if (TargetLabel != null)
            {
                assignerScope.BuildAssignerControl(TargetLabel, "TargetLabel");
            }

            if (TargetValueDisplayString != null)
            {
                assignerScope.BuildAssignerControl(TargetValueDisplayString, "TargetValueDisplayString");
            }

            // Maps each signal meter to "SignalMeter0" through "SignalMeter5"; the cast gives the
            // dictionary the key type IBuildsAssignerControl, and distinct instances keep
            // ToDictionary from hitting duplicate keys.
            assignerScope.BuildAssignerControls(Enumerable.Range(0, meterViewModels.Length).ToDictionary(j => (IBuildsAssignerControl)meterViewModels[j], j => "SignalMeter" + j));

            // Same scheme with the "PeakHoldMeter" prefix, so index j here and above refers to the
            // same bar.
            assignerScope.BuildAssignerControls(Enumerable.Range(0, peakHoldMeterViewModels.Length).ToDictionary(j => (IBuildsAssignerControl)peakHoldMeterViewModels[j], j => "PeakHoldMeter" + j));
        }
        #endregion

        # region Nested types

        /// <summary>
        /// View model containing one meter bar
        /// </summary>
        public class MeterBar
        {
            /// <summary>
            /// Plain settable references without change notification; the bar holds the same meter
            /// objects as the arrays, not copies.
            /// </summary>
            public MeterViewModel SignalMeter { get; set; }
            public MeterViewModel PeakHoldMeter { get; set; }
            public RealAssignerControlViewModel ReleaseReal { get; set; }
            public RealAssignerControlViewModel TargetReal { get; set; }
        }

        #endregion
    }
}
