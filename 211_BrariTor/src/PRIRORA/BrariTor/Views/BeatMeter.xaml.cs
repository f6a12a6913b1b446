/*
 * Drives the opacity of the Beat element from live meter levels. The view model's SingleMeterBars
 * are flattened into MeterEntries whenever the data context or that property changes. A single
 * static timer, shared by every instance, raises ticks; each visible instance reads the loudest
 * current raw value and eases its brightness towards it. The view model subscription is dropped on
 * unload or on a context change and taken up again on load, so an instance holds at most one view
 * model at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for BeatMeter.xaml
    /// </summary>
    public partial class BeatMeter
    {
        private double _brightness;
        /// <summary>
        /// Stopwatch tick count from the previous refresh, used to turn the gap between ticks into
        /// seconds.
        /// </summary>
        private long _timeStamp;
        private MeterViewModel _viewModel;

        public readonly List<MeterEntry> MeterEntries = new List<MeterEntry>();

        public BeatMeter()
        {
            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            InitializeComponent();
            BatchBuildEmulator();
        }

        /// <summary>
        /// Static, so all meters share one timer that starts when the class is first used; each
        /// instance adds or removes only its own Tick handler.
        /// </summary>
        private static readonly DispatcherTimer s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
        {
            Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs),
            IsEnabled = true
        };

        #region Anonymous Meter Mixing

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old view model is released first, because QuoteActivity ignores a new one while
            // _viewModel is still set.
            DisposeStream();
            QuoteActivity();
            BatchBuildEmulator();
        }

        private void QuoteActivity()
        {
            var viewModel = DataContext as MeterViewModel;

            // Returning while a view model is already held stops Loaded from adding a second
            // PropertyChanged handler to it.
            if (viewModel == null || _viewModel != null)
                return;

            viewModel.PropertyChanged += OnViewModelPropertyChanged;
            _viewModel = viewModel;
        }

        private void DisposeStream()
        {
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                _viewModel = null;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            QuoteActivity();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            DisposeStream();
        }

        private void OnViewModelPropertyChanged(object o, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SingleMeterBars")
                BatchBuildEmulator();
        }

        private void BatchBuildEmulator()
        {
            var viewModel = DataContext as MeterViewModel;

            if (viewModel == null)
                return;

            MeterEntries.Clear();

            foreach (var singleMeterBarInfo in viewModel.SingleMeterBars)
                MeterEntries.AddRange(singleMeterBarInfo.MeterEntries);

            // Brightness restarts at zero after every rebuild, so the next tick fades in from
            // dark.
            _brightness = 0;
        }

        #endregion

        #region Meter Blend

        private void OnVisibilityChanged(object o, DependencyPropertyChangedEventArgs e)
        {
            // The timer keeps firing while the control is hidden, so attaching and detaching here
            // decides whether this instance does any work.
            if (IsVisible)
                s_refreshTimer.Tick += OnRefreshTimerTick;
            else
                s_refreshTimer.Tick -= OnRefreshTimerTick;
        }

        private void OnRefreshTimerTick(object o, EventArgs e)
        {
            if (!IsVisible)
                return;

            // NaN readings are skipped and a 0 is appended, so an empty list gives 0 and the level
            // is never below 0.
            double amount = MeterEntries.Select(MeterSlots.GetRawMeterValue).Where(num => !double.IsNaN(num)).Concat(new double[] {0}).Max();

            long timestamp = Stopwatch.GetTimestamp();
            // Despite the name this is in seconds: the tick difference divided by ticks per
            // second.
            double elapsedTimeDsec = (timestamp - _timeStamp) / (double) Stopwatch.Frequency;
            _timeStamp = timestamp;

            // Rising levels follow ten times faster than falling ones; for example, from 0.2
            // towards 0.8 with 0.005 s elapsed, 100 * 0.005 * 0.6 adds 0.3 and gives 0.5.
            double approachRate = amount >= _brightness
                ? 100 // Snap to audio
                : 10; // Smooth

            // http://en.wikipedia.org/wiki/Exponential_smoothing
            _brightness += approachRate*elapsedTimeDsec*(amount - _brightness);

            _brightness.RangeLimit(0, 1);

            Beat.Opacity = _brightness;
        }

        #endregion
    }
}
