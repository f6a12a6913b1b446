using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Media;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Tools
{
    /// <summary>
    /// The FFT analyser with its history: besides the analyser's controls (253's view model) it
    /// binds the user time and spectrogram mode, and once a view has first attached it reads the
    /// graph's meters at the meter update rate into a history of spectra (one series per run of
    /// the graph's sources), which spectrogram plotters draw.
    /// </summary>
    public class FftAnalyserViewModel : PRIRORA.ViewModel.Effects.Tools.FftAnalyserViewModel, ILoadsInAssignerScope
    {
        /// <summary>The time the history holds, which a spectrogram's rows share out.</summary>
        public static readonly TimeSpan HistoryLength = TimeSpan.FromSeconds(10.0);

        private static readonly Lazy<Dictionary<FftAnalyserDisplay, HeatMap>> s_heatMaps = new Lazy<Dictionary<FftAnalyserDisplay, HeatMap>>(() => new Dictionary<FftAnalyserDisplay, HeatMap>
        {
            { FftAnalyserDisplay.CentreLeft, new HeatMap(-120.0, 0.0, Colors.Black, Colors.DarkGreen, Colors.LimeGreen, Colors.Yellow, Colors.White) },
            { FftAnalyserDisplay.Right, new HeatMap(-120.0, 0.0, Colors.Black, Colors.DarkBlue, Colors.DodgerBlue, Colors.Cyan, Colors.White) },
            { FftAnalyserDisplay.RightLeftDifference, new HeatMap(-60.0, 60.0, Colors.Blue, Colors.Black, Colors.Red) }
        });

        private readonly FftAnalyserMeterValues meterValues = new FftAnalyserMeterValues();
        private FftAnalyserHistory history;
        private Timer meterTimer;
        private DateTime yearZero;
        private bool plotSourceDifference;

        public FftAnalyserViewModel(bool makeLabelViewModels, bool valueAndUnitsTextStyledTogether = true)
            : base(makeLabelViewModels, valueAndUnitsTextStyledTogether)
        {
            AddChildren(new UIFramework.ViewModel[]
                                {
                                    UserTime = new RealAssignerControlViewModel(),
                                    SpecgramMode = new LedSwitchAssignerControlViewModel()
                                });
            Graph.PropertyChanged += OnGraphPropertyChanged;
        }

        public RealAssignerControlViewModel UserTime { get; private set; }
        public LedSwitchAssignerControlViewModel SpecgramMode { get; private set; }

        /// <summary>Whether the spectrograms plot the right-left difference.</summary>
        public bool PlotSourceDifference
        {
            get { return plotSourceDifference; }
            set
            {
                plotSourceDifference = value;
                OnPropertyChanged(nameof(PlotSourceDifference));
            }
        }

        /// <summary>The spectra read so far; null until a view has first attached.</summary>
        public FftAnalyserHistory History
        {
            get { return history; }
            private set
            {
                history = value;
                HistoryChanged?.Invoke();
            }
        }

        /// <summary>Raised when History is another history.</summary>
        public event Action HistoryChanged;

        /// <summary>Raised when a series of spectra ends (the graph's sources change).</summary>
        public event Action CurrentDataSeriesFinished;

        public static HeatMap GetHeatMap(FftAnalyserDisplay display)
        {
            return s_heatMaps.Value[display];
        }

        public new void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                             {
                                                                {UserTime, "UserTime"},
                                                                {SpecgramMode, "SpecgramMode"},
                                                             });
        }

        /// <summary>
        /// A view has attached: the history starts, and the graph's meters are read into it at the
        /// meter update rate from now on.
        /// </summary>
        public override void FirstViewAttached()
        {
            if (meterTimer != null)
            {
                return;
            }

            yearZero = DateTime.UtcNow;
            History = new FftAnalyserHistory(HistoryLength);
            var period = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs);
            meterTimer = new Timer(delegate { ReadSpectrum(DateTime.UtcNow); }, null, period, period);
        }

        /// <summary>
        /// Reads the graph's meters (its first source the centre/left channel, its second the
        /// right) over the slots the console reports and writes the spectrum to the history.
        /// </summary>
        protected void ReadSpectrum(DateTime timestamp)
        {
            var sources = Graph.SourceInfoList;
            var currentHistory = History;
            if (sources == null || sources.Count == 0 || currentHistory == null)
            {
                return;
            }

            lock (meterValues)
            {
                int lastSlot = Math.Min(SlotFreqs?.Count ?? FftAnalyserValues.NumSlots, FftAnalyserValues.NumSlots) - 1;
                meterValues.ReadMeters(sources[0].FirstMeter, sources.Count > 1 ? sources[1].FirstMeter : (MeterEntry?)null, 0, lastSlot);
                currentHistory.WriteToHistory(meterValues, timestamp, yearZero);
            }
        }

        /// <summary>Other sources for the graph end the series: the next spectrum starts a new one.</summary>
        private void OnGraphPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Graph.SourceInfoList) && History != null)
            {
                yearZero = DateTime.UtcNow;
                CurrentDataSeriesFinished?.Invoke();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                meterTimer?.Dispose();
                meterTimer = null;
            }
            base.Dispose(disposing);
        }
    }
}
