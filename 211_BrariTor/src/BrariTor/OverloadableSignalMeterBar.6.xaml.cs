/*
 * Drives a vertical level meter bar that shows the loudest of several meter entries, drawn across
 * a lower and an upper section. One static DispatcherTimer, created by the first instance, raises
 * the ticks; each loaded, visible bar adds its own handler. That handler reads raw and peak power
 * for every entry of the selected bar, converts them to dB, moves the displayed level toward the
 * target at a rate from MeterTableScale, and latches the over-6dB flag. Every change of level,
 * size or bound data ends in UpdateLayout_impl, which places the hiders, the peak hold rectangle
 * and the overload indicators. BarNo and SingleMeterBars together pick the bar description; the
 * bar collapses when the list is null or the index is out of range.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for OverloadableSignalMeterBar.xaml
    /// </summary>
    internal partial class DeploymentConverterMemoryResolver : UserControl
    {
        #region Class Data

        /// <summary>
        /// Plain copy of the BarNo dependency property, so MeterInfo and the tick handler can read
        /// it without GetValue; only OnBarNoPropertyChanged writes it.
        /// </summary>
        private int _barNo;

        /// <summary>
        /// Private copy of the bound SingleMeterBars list, refilled on each change of the list or
        /// the bar number; MeterInfo indexes it with _barNo.
        /// </summary>
        private readonly List<MeterFormatConverter.SingleMeterBarInfo> _display_meters = new List<MeterFormatConverter.SingleMeterBarInfo>();

        private const MeterDisplayType DisplayType = MeterDisplayType.VuProgram;
        /// <summary>
        /// Power bounds for clamping raw readings: 10^(0.05*s) undoes 20*log10, so clamping power
        /// between these values keeps the converted dB between the VU program scale's minimum and
        /// maximum. For example, a scale minimum of -40 would give 10^-2 = 0.01.
        /// </summary>
        private readonly double m_meterMinMilliWatt = Math.Pow(10.0, 0.05 * MeterTableScale.MinScaleVal(MeterDisplayType.VuProgram));
        private readonly double m_meterMaxMilliWatt = Math.Pow(10.0, 0.05 * MeterTableScale.MaxScaleVal(MeterDisplayType.VuProgram));

        /// <summary>
        /// Floor level in dB: the start value, the target when there is no bar to read, and the
        /// value used for NaN or non-positive power readings.
        /// </summary>
        private const double InitDisplayDbVal = -43.0;
        private double _displayedDb = InitDisplayDbVal;
        private double _peakHoldCurrentDbSignal = InitDisplayDbVal;

        private double _meterFill = 0;   // (0 to 1)

        // height in pixels of the lower section
        private double _yTopInPixels = 0;

        // height in pixels of the upper section
        private double _upperHeightInPixels = 0;

        // current rectangle bottom in pixels (up from bottom)
        private double _currentRectBottom = 0;

        // hidden part of the bar in pixels (down from top)
        private double _currentRectTopYPix = 0;

        // this is one full deflection in pixels,
        // equal to the height of both sections together
        private double _currentRectOverdrawnVisibleHeight = 0;

        /// <summary>
        /// Shared by every instance, so all bars refresh on the same ticks; each bar adds or
        /// removes only its own Tick handler.
        /// </summary>
        private static DispatcherTimer s_refreshTimer = null;
        /// <summary>
        /// Stopwatch timestamp of the previous tick; it starts at 0, so the first tick's elapsed
        /// time is the whole timestamp value and its step is limited only by the cap on the
        /// remaining gap.
        /// </summary>
        long _previousClockTicks = 0;

        // OVER 6dB HOLD

        // timing for the over-6dB hold
        private long _maxOverStartClockTicks = 0;

        // whether the "over-0dB" sensor is turned on
        private bool _overColorHit = false;

        // whether the "over-6dB" sensor is turned on
        private bool _over6ColorHit = false;

        // whether to show the peak hold bar
        private bool _fgPeakHoldShow = true;
        // margin that places the peak hold rectangle
        private Thickness _peakHoldMargin = new Thickness(2, 0, 2, 0);

        #endregion // Class Data

        /// <summary>
        /// Initializes a new instance of the meter bar.
        /// This parameterless constructor is needed to build the control during initialization
        /// </summary>
        public DeploymentConverterMemoryResolver()
        {
            InitializeComponent();

            // Only the first constructed bar creates the timer; IsEnabled starts it right away, at
            // Send priority, with the interval from MeterSettings.METER_UPDATE_MS.
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(MeterSettings.METER_UPDATE_MS),
                    IsEnabled = true
                };
            }
        }

        #region Dependency Properties

        /// <summary>
        /// Defaults to -1, an index that MeterInfo treats as no bar.
        /// </summary>
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register("BarNo", typeof(int), typeof(DeploymentConverterMemoryResolver), new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars", typeof(List<MeterFormatConverter.SingleMeterBarInfo>), typeof(DeploymentConverterMemoryResolver), new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        public static readonly DependencyProperty Overload0dBProperty =
            DependencyProperty.Register("Overload0dB", typeof(bool), typeof(DeploymentConverterMemoryResolver), new UIPropertyMetadata(false));

        public static readonly DependencyProperty Overload6dBProperty =
            DependencyProperty.Register("Overload6dB", typeof(bool), typeof(DeploymentConverterMemoryResolver), new UIPropertyMetadata(false));

        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register("PeakHoldVisibility", typeof(Visibility), typeof(DeploymentConverterMemoryResolver), new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

        /// <summary>
        /// Returns null for any index outside the copied list, which callers use to skip reading
        /// meters.
        /// </summary>
        private MeterFormatConverter.SingleMeterBarInfo MeterInfo => 0 <= _barNo && _barNo < _display_meters.Count ? _display_meters[_barNo] : null;

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var source_obj = (DeploymentConverterMemoryResolver)source;
            // The field must be set before the list handler runs, because that handler checks the
            // index through _barNo; running it again checks visibility for the new number.
            source_obj._barNo = source_obj.BarNo;
            if (source_obj.SingleMeterBars != null)
                OnSingleMeterBarsPropertyChanged(source, e);
        }

        public int BarNo
        {
            get => (int)GetValue(BarNoProperty);
            set => SetValue(BarNoProperty, value);
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var source_obj = (DeploymentConverterMemoryResolver)source;

            // reset the child
            source_obj._display_meters.Clear();

            // A null list hides the bar; the copy was already cleared above, so MeterInfo now
            // returns null.
            if (source_obj.SingleMeterBars == null)
            {
                source_obj.Visibility = Visibility.Collapsed;
                return;
            }

            // ReSharper disable once CoVariantArrayConversion
            source_obj._display_meters.AddRange(source_obj.SingleMeterBars.ToArray()); // copy, so later changes to the bound list don't affect the display
            // invalid index gives null; make us invisible
            if (source_obj._barNo < 0 || source_obj._barNo >= source_obj._display_meters.Count)
            {
                source_obj.Visibility = Visibility.Collapsed;
                return;
            }

            // A valid new selection restarts the display from the floor level and resets the
            // over-6dB hold start time before redrawing; the bar is made visible only after layout
            // is updated.
            source_obj._maxOverStartClockTicks = 0;
            source_obj._displayedDb = InitDisplayDbVal;

            source_obj.UpdateLayout_impl();

            source_obj.Visibility = Visibility.Visible;
        }

        public List<MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get => (List<MeterFormatConverter.SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty);
            set => SetValue(SingleMeterBarsProperty, value);
        }

        /// <summary>
        /// Read-only to callers; UpdateRectOverdrawnRectOpacityForNotLoudEnough pushes the current
        /// flag with SetValue on every layout update, so bindings can observe it.
        /// </summary>
        public bool Overload0dB=> (bool)GetValue(Overload0dBProperty);

        public bool Overload6dB => (bool)GetValue(Overload6dBProperty);

        private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var source_obj = (DeploymentConverterMemoryResolver)source;
            // Only the flag changes here; while it is false the peak hold update is skipped and
            // the peak rectangles stay where they were last placed.
            source_obj._fgPeakHoldShow = source_obj.PeakHoldVisibility == Visibility.Visible;
        }

        /// <summary>
        /// <para>Whether the peak hold should be visible.</para>
        /// </summary>
        public Visibility PeakHoldVisibility
        {
            get => (Visibility)GetValue(PeakHoldVisibilityProperty);
            set => SetValue(PeakHoldVisibilityProperty, value);
        }

        #endregion

        #region Public API

        /// <summary>
        /// <para>Gets or sets the displayed level in dB.</para>
        /// </summary>
        public double DbLevel
        {
            get => _displayedDb;
            // A written value becomes the start point of the next tick, which moves it on toward
            // the measured target, so it lasts only until then.
            set => _displayedDb = value;
        }
        #endregion // Public API

        #region Layout
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            _yTopInPixels = lowerSection.ActualHeight;
            _upperHeightInPixels = upperSection.ActualHeight;
            // Full deflection spans both sections; a 200-pixel lower and a 40-pixel upper section
            // give 240 pixels.
            _currentRectOverdrawnVisibleHeight = _yTopInPixels + _upperHeightInPixels;
            UpdateLayout_impl();
        }
        #endregion // Layout

        private void s_refreshTimer_Tick(object sender, EventArgs eventArgs)
        {

            var meter_max_db = InitDisplayDbVal; // -43 db

            double meter_peak_db = InitDisplayDbVal;
            // With no selected bar, or while hidden, target and peak both stay at -43 dB, so the
            // displayed level falls toward the floor.
            if (MeterInfo != null && IsVisible)
                meter_max_db = CalculateMeterMaxDb(out meter_peak_db);

            var clock_ticks = Stopwatch.GetTimestamp();

            // seconds since last update
            var elapsed_seconds = (double)(clock_ticks - _previousClockTicks) / Stopwatch.Frequency;
            _previousClockTicks = clock_ticks;

            //1. move _displayedDb towards meter_max_db
            var shallIncrement = meter_max_db >= _displayedDb;
            // The direction comes from comparing target and current level; the speed comes from
            // MeterTableScale for that direction and the current level, and is then scaled by the
            // elapsed seconds.
            var currentSpeedDbPerSecond = MeterTableScale.GetScaledDeltaDb(shallIncrement, _displayedDb, MeterDisplayType.VuProgram);

            var signedSpeedDbPerSecond = currentSpeedDbPerSecond * elapsed_seconds;
            if (shallIncrement)
            {
                // Capping the step at the remaining gap keeps the level from passing the target;
                // at -10 dB with a target of -8 dB, a computed step of 3 dB is cut to 2 dB.
                signedSpeedDbPerSecond = Math.Min(signedSpeedDbPerSecond, meter_max_db - _displayedDb);
            }
            else
            {
                // The gap is negative when falling, so Math.Max keeps the level from dropping
                // below the target.
                signedSpeedDbPerSecond = Math.Max(signedSpeedDbPerSecond, meter_max_db - _displayedDb);
            }
            _displayedDb += signedSpeedDbPerSecond;

            //2. the peak hold follows the signal peak but never falls below the displayed level
            _peakHoldCurrentDbSignal = Math.Max(meter_peak_db, _displayedDb);

            //3. latch the over-6dB indicator and release it after the hold duration
            if (meter_max_db >= 6.0)
            {
                // Any tick with the target at or above 6 dB sets the flag and restarts the hold
                // time, so the hold counts from the last such reading.
                _over6ColorHit = true;
                _maxOverStartClockTicks = clock_ticks;
            }
            else if (_over6ColorHit)
            {
                // The hold ends once the elapsed ticks exceed Stopwatch.Frequency times the
                // setting in seconds; a setting of exactly 61 uses int.MaxValue seconds instead.
                // With a setting of 3, the flag clears on the first tick more than 3 seconds after
                // the last reading at or above 6 dB.
                var over6Forever = MeterSettings.Instance.OverloadHoldDuration == 61;
                if (clock_ticks - _maxOverStartClockTicks >
                    Stopwatch.Frequency * (over6Forever ? 2147483647 : MeterSettings.Instance.OverloadHoldDuration))
                    _over6ColorHit = false;
            }

            // Redrawing runs on every tick; the helper methods compare with cached values before
            // touching UI elements.
            UpdateLayout_impl();
        }

        private void UpdateRectCurrentPositionBottomAndHeight()
        {
            _meterFill = MeterTableScale.GetMeterFill(_displayedDb, DisplayType);


            // Bottom is clamped to the range 0 to height minus 1, so at full deflection the top
            // edge lands at pixel 1 and one pixel stays hidden.
            _currentRectBottom = _meterFill * _currentRectOverdrawnVisibleHeight;
            if (_currentRectBottom > _currentRectOverdrawnVisibleHeight - 1.0)
                _currentRectBottom = _currentRectOverdrawnVisibleHeight - 1.0;
            if (_currentRectBottom < 0)
                _currentRectBottom = 0;

            // Rounding up to whole pixels and comparing with the cached value means the hiders
            // change only when the top edge moves by a pixel. With 240 pixels and a 40-pixel upper
            // section, fill 0.5 gives bottom 120 and top 120, so upperHider is 40 and lowerHider
            // 80; fill 0.9 gives top 24, so upperHider is 24 and lowerHider 0.
            var rect_top_y_pix = Math.Ceiling(_currentRectOverdrawnVisibleHeight - _currentRectBottom);

            if (_currentRectTopYPix != rect_top_y_pix)
            {
                _currentRectTopYPix = rect_top_y_pix;

                if (_currentRectTopYPix > _upperHeightInPixels)
                {
                    upperHider.Value = _upperHeightInPixels;
                    lowerHider.Value = _currentRectTopYPix - _upperHeightInPixels;
                }
                else
                {
                    upperHider.Value = _currentRectTopYPix;
                    lowerHider.Value = 0;
                }
            }
        }

        private void UpdateRectPeakHoldBottomAndTextPosition()
        {
            if (_fgPeakHoldShow)
            {

                // The peak sits one pixel below the scaled fill and is clamped at 0; with 240
                // pixels and a 200-pixel lower section, fill 0.9 gives 215, which is above 199, so
                // it goes to the upper rectangle with a bottom margin of 15.
                var m_meter_scale_peak_ratio = MeterTableScale.GetMeterFill(_peakHoldCurrentDbSignal, DisplayType);

                var peak_bottom = m_meter_scale_peak_ratio * _currentRectOverdrawnVisibleHeight - 1.0;

                if (peak_bottom < 0)
                    peak_bottom = 0;

                // Only one peak rectangle is opaque at a time; the shared Thickness struct is
                // copied into the chosen rectangle, and the comparison skips reassignment when the
                // bottom offset hasn't changed.
                if (peak_bottom <= _yTopInPixels - 1.0)
                {
                    if (_peakHoldMargin.Bottom != peak_bottom)
                    {
                        upperPeakHold.Opacity = 0;
                        lowerPeakHold.Opacity = 1;
                        _peakHoldMargin.Bottom = peak_bottom;
                        lowerPeakHold.Margin = _peakHoldMargin;
                    }
                }
                else
                {
                    // in the upper section
                    if (_peakHoldMargin.Bottom != peak_bottom - _yTopInPixels)
                    {
                        upperPeakHold.Opacity = 1;
                        lowerPeakHold.Opacity = 0;
                        _peakHoldMargin.Bottom = peak_bottom - _yTopInPixels;
                        upperPeakHold.Margin = _peakHoldMargin;
                    }
                }
            }
        }

        private void UpdateRectOverdrawnRectOpacityForNotLoudEnough()
        {
            // Unlike the latched over-6 flag, _overColorHit is recomputed on every meter read;
            // each indicator and its frame change together, and only when their visibility
            // actually differs.
            if (_overColorHit)
            {
                if (over0Indicator.Visibility != Visibility.Visible)
                {
                    over0Indicator.Visibility = Visibility.Visible;
                    over0Frame.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (over0Indicator.Visibility != Visibility.Hidden)
                {
                    over0Indicator.Visibility = Visibility.Hidden;
                    over0Frame.Visibility = Visibility.Hidden;
                }
            }
            this.SetValue(Overload0dBProperty, _overColorHit);
            if (_over6ColorHit)
            {
                if (over6Indicator.Visibility != Visibility.Visible)
                {
                    over6Indicator.Visibility = Visibility.Visible;
                    over6Frame.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (over6Indicator.Visibility != Visibility.Hidden)
                {
                    over6Indicator.Visibility = Visibility.Hidden;
                    over6Frame.Visibility = Visibility.Hidden;
                }
            }
            this.SetValue(Overload6dBProperty, _over6ColorHit);
        }

        /// <summary>
        /// Works only from cached state, so it can run before the first size change; with all
        /// heights 0 every computed position is 0 as well.
        /// </summary>
        private void UpdateLayout_impl()
        {
            UpdateRectCurrentPositionBottomAndHeight();

            UpdateRectPeakHoldBottomAndTextPosition();

            UpdateRectOverdrawnRectOpacityForNotLoudEnough();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // Only a bar that is visible at load resets to the floor and subscribes; a bar that
            // becomes visible later subscribes through OnVisibilityChanged.
            if (IsVisible)
            {
                _displayedDb = InitDisplayDbVal;
                _peakHoldCurrentDbSignal = InitDisplayDbVal;
                UpdateLayout_impl();

                if (s_refreshTimer != null) s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null) s_refreshTimer.Tick -= s_refreshTimer_Tick;
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // An immediate tick refreshes the display as soon as the bar becomes visible
                // instead of waiting for the next interval; the null event args are not read by
                // the handler.
                s_refreshTimer_Tick(sender, null);

                if (s_refreshTimer != null) s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
            else
            {
                if (s_refreshTimer != null) s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }

        /// <summary>
        /// Callers must ensure MeterInfo is non-null. The target is the loudest first value and the
        /// peak the loudest second value over all entries, both starting at -43 dB; a value of 1.0
        /// gives 0 dB and 2.0 about 6.02 dB. Only first values are clamped to the scale's power
        /// range. The over-0dB flag is set if any entry reports overload, and entries are no longer
        /// queried once it is set.
        /// </summary>
        private double CalculateMeterMaxDb(out double meter_peak_db)
        {
            var meter_max_db = InitDisplayDbVal;
            meter_peak_db = InitDisplayDbVal;
            _overColorHit = false;

            foreach (var entry in MeterInfo.MeterEntries)
            {
                var power = MeterSlots.GetRawAndPeakMeterValue(entry);

                var meter_db = double.IsNaN(power[0]) || power[0] <= 0 ?
                                   InitDisplayDbVal :
                                   20.0 * Math.Log10(RangeLimitHelper.RangeLimit(power[0], m_meterMinMilliWatt, m_meterMaxMilliWatt));

                var peak_db = double.IsNaN(power[1]) || power[1] <= 0 ?
                                  InitDisplayDbVal :
                                  20.0 * Math.Log10(power[1]);

                meter_max_db = Math.Max(meter_max_db, meter_db);
                meter_peak_db = Math.Max(meter_peak_db, peak_db);

                if (!_overColorHit)
                    _overColorHit = MeterSlots.GetMeterOverload(entry);
            }
            return meter_max_db;
        }
    }
}
