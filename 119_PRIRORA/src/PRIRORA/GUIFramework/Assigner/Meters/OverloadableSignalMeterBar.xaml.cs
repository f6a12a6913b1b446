namespace PRIRORA.GUIFramework.Assigner.Meters
{
    using static PRIRORA.DisplayUtils.MeterFormatConverter;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Constants;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Ranges;
    using PRIRORA.WpfCustomControls;

    internal partial class OverloadableSignalMeterBar
    {
        /// <summary>
        /// display type used for all scale calculations of this meter bar
        /// </summary>
        private const MeterDisplayType DisplayType = MeterDisplayType.SignalOverloadable;

        /// <summary>
        /// dB value shown when no signal is present
        /// </summary>
        private const double InitDisplayDbVal = -43;

        /// <summary>
        /// Dependency Property.
        /// </summary>
        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register("BarNo", typeof(int), typeof(OverloadableSignalMeterBar), new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        /// <summary>
        /// Dependency Property.
        /// </summary>
        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>), typeof(OverloadableSignalMeterBar), new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        /// <summary>
        /// Dependency Property.
        /// </summary>
        public static readonly DependencyProperty Overload0dBProperty = DependencyProperty.Register("Overload0dB", typeof(bool), typeof(OverloadableSignalMeterBar), new UIPropertyMetadata(false));

        /// <summary>
        /// Dependency Property.
        /// </summary>
        public static readonly DependencyProperty Overload6dBProperty = DependencyProperty.Register("Overload6dB", typeof(bool), typeof(OverloadableSignalMeterBar), new UIPropertyMetadata(false));

        /// <summary>
        /// Dependency Property.
        /// </summary>
        public static readonly DependencyProperty PeakHoldVisibilityProperty = DependencyProperty.Register("PeakHoldVisibility", typeof(Visibility), typeof(OverloadableSignalMeterBar), new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

        /// <summary>
        /// scale range used for linear scale values
        /// </summary>
        private readonly double _linearScaleFactorMin = Math.Pow(10, 0.05 * MeterTableScale.MinScaleVal(DisplayType));

        /// <summary>
        /// scale range used for linear scale values
        /// </summary>
        private readonly double _linearScaleFactorMax = Math.Pow(10, 0.05 * MeterTableScale.MaxScaleVal(DisplayType));

        /// <summary>
        /// store info about each signal meterbar from the model
        /// </summary>
        private readonly List<SingleMeterBarInfo> _info = new List<SingleMeterBarInfo>();

        /// <summary>
        /// Shared static updating timer. All instances of meter bar controls subscribe
        /// to update events on this timer which ensures minimal CPU usage and synchronised meter updates.
        /// </summary>
        private static DispatcherTimer _refreshTimer;

        /// <summary>
        /// meter bar index taken over from BarNo
        /// </summary>
        private int _barNo;

        /// <summary>
        /// stop-watch for determining time-delta between successive updates
        /// </summary>
        private long _lastTimestampMark;

        /// <summary>
        /// delta dB movement per second
        /// </summary>
        private double _deltaDbPerSec;

        /// <summary>
        /// last frame db value from peak value
        /// </summary>
        private double _lastPeakDbFrame = InitDisplayDbVal;

        /// <summary>
        /// last displayed from db value
        /// </summary>
        private double _lastRawDbValue = InitDisplayDbVal;

        /// <summary>
        /// stopwatch start time for overload tracking
        /// </summary>
        private long _overload6StartTime;

        /// <summary>
        /// current overload state
        /// </summary>
        private bool _overload6DbState;

        /// <summary>
        /// current 0dB overload state
        /// </summary>
        private bool _overloadState;

        /// <summary>
        /// ActualHeight of the inner area of the meter bar control
        /// </summary>
        private double _meterbarViewHeight;

        /// <summary>
        /// height of the colour rectangle of the meter bar
        /// </summary>
        private double _colourrectHeight;

        /// <summary>
        /// height of the display gap part of the meter bar
        /// </summary>
        private double _displaygapHeight;

        /// <summary>
        /// height from bottom of meter to current meter level
        /// </summary>
        private double _meterHeight;

        /// <summary>
        /// last set height of overload meter gap rectangle
        /// </summary>
        private double _meterGapRectHeight;

        /// <summary>
        /// Thickness assigned to peak-hold indicator
        /// </summary>
        private Thickness _peakHoldUpdateMargin = new Thickness(2, 0, 2, 0);

        /// <summary>
        /// determines if peak-hold indicators is updated
        /// </summary>
        private bool _peakHoldUpdateState = true;

        public OverloadableSignalMeterBar()
        {
            InitializeComponent();

            // One timer is shared by every instance and is created by the first constructor; each
            // instance only subscribes and unsubscribes its own handler.
            if (_refreshTimer == null)
            {
                _refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs),
                    IsEnabled = true
                };
            }
        }

        /// <summary>
        /// return true if all peak meters the display manages are set to 0dB overload
        /// </summary>
        public bool Overload0dB
        {
            get { return (bool)GetValue(Overload0dBProperty); }
        }

        /// <summary>
        /// return true if all peak meters the display manages are set to 6dB overload
        /// </summary>
        public bool Overload6dB
        {
            get { return (bool)GetValue(Overload6dBProperty); }
        }

        /// <summary>
        /// return and info object for the meter assigned to this display
        /// if the assigned meter ID is not valid, return null
        /// </summary>
        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (_barNo >= 0 && _barNo < _info.Count)
                {
                    return _info[_barNo];
                }

                return null;
            }
        }

        /// <summary>
        /// get or set the meter bar index assigned to this display
        /// </summary>
        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        /// <summary>
        /// get or set the list of meterbar display info objects assigned to this display
        /// </summary>
        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        /// <summary>
        /// update display settings if the signal meter bar list is changed
        /// this will set the indicated display information for this display
        /// </summary>
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // The list is copied into _info, so later changes to the bound list are seen only when
            // the property is set again.
            var fader = (OverloadableSignalMeterBar)source;

            // update display info list
            fader._info.Clear();

            // if info list is null, hide display and return
            if (fader.SingleMeterBars == null)
            {
                fader._overloadState = false;
                fader.UpdateOverloadIndicators();
                fader.Visibility = Visibility.Collapsed;
                return;
            }

            // add display data to display
            fader._info.AddRange(fader.SingleMeterBars.ToArray());

            // check index to see if the index is valid - if not hide display and return
            if (fader._barNo < 0 || fader._barNo >= fader._info.Count)
            {
                fader._overloadState = false;
                fader.UpdateOverloadIndicators();
                fader.Visibility = Visibility.Collapsed;
                return;
            }

            // reset display info values
            fader._overload6StartTime = 0;
            fader._overload6DbState = false;
            // Restart the bar from the resting level so a newly assigned meter rises from the
            // bottom instead of jumping from the previous meter's level.
            fader._lastRawDbValue = InitDisplayDbVal;
            fader.UpdateDisplay();

            fader.Visibility = Visibility.Visible;
        }

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var fader = (OverloadableSignalMeterBar)source;
            // Cached in a field because the timer tick reads it on every update, avoiding a
            // dependency-property lookup each time.
            fader._barNo = fader.BarNo;
            OnSingleMeterBarsPropertyChanged(source, e);
        }

        /// <summary>
        /// Enables or disables the peak-hold indicator updates according to PeakHoldVisibility,
        /// e.g. to disable peak hold for graphical level indicators (e.g. dynamics).
        /// </summary>
        /// <param name="source">instance of the owner of the DependencyProperty</param>
        /// <param name="e">event information about the DependencyProperty change</param>
        static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var fader = (OverloadableSignalMeterBar)source;
            fader._peakHoldUpdateState = fader.PeakHoldVisibility == Visibility.Visible ? true : false;
        }

        public Visibility PeakHoldVisibility
        {
            get { return (Visibility)GetValue(PeakHoldVisibilityProperty); }
            set { SetValue(PeakHoldVisibilityProperty, value); }
        }

        /// <summary>
        /// on size changed dynamically update to size appropriately
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            _meterbarViewHeight = meterbarView.ActualHeight;
            _colourrectHeight = meterbarGap.ActualHeight;

            // The full travel spans both the upper gap area and the lower view area, so fill
            // fractions are scaled to their combined height.
            _displaygapHeight = _meterbarViewHeight + _colourrectHeight;

            UpdateDisplay();
        }

        /// <summary>
        /// shared timer update for all meter bars - this function is responsible for
        /// updating its owned bar meter level according to the linked signal meter parameter
        /// and the update interval (delta-dB per second) is derived from current display settings
        /// that are shared by all meter bars that are implemented with CMeterBar.
        /// </summary>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            var maxValue = InitDisplayDbVal;
            var maxPeakValue = InitDisplayDbVal;

            if (MeterInfo != null && IsVisible)
            {
                // The 0 dB state is rebuilt from scratch on every tick and latches true as soon as
                // any one entry reports overload; with no visible meter it stays false.
                _overloadState = false;
                foreach (var meterEntry in MeterInfo.MeterEntries)
                {
                    var rawPeak = MeterSlots.GetRawAndPeakMeterValue(meterEntry);

                    // A missing, NaN or non-positive raw level reads as -43 dB; any other level is
                    // clamped to the linear range of the dB scale before conversion, so 20*log10
                    // never sees zero or a value off the scale.
                    var dbValue = (double.IsNaN(rawPeak[0]) || rawPeak[0] <= 0)
                        ? InitDisplayDbVal
                        : 20.0 * Math.Log10(rawPeak[0].RangeLimit(_linearScaleFactorMin, _linearScaleFactorMax));

                    // The peak value is converted without clamping, so a peak above the scale
                    // maximum gives a dB value beyond the top of the bar; the peak-hold drawing
                    // relies on the fill lookup to cope with that.
                    var dbPeakValue = double.IsNaN(rawPeak[1]) || rawPeak[1] <= 0
                        ? InitDisplayDbVal
                        : 20.0 * Math.Log10(rawPeak[1]);

                    maxValue = Math.Max(maxValue, dbValue);
                    maxPeakValue = Math.Max(maxPeakValue, dbPeakValue);

                    if (!_overloadState)
                    {
                        _overloadState = MeterSlots.GetMeterOverload(meterEntry);
                    }
                }
            }

            var currentTimestamp = Stopwatch.GetTimestamp();
            // Seconds since the previous tick, used to make the ballistics independent of timer
            // jitter. On the very first tick the mark is zero, so this is the whole uptime and the
            // step is capped only by the clamp below.
            var deltaTime = (currentTimestamp - _lastTimestampMark) / (double)Stopwatch.Frequency;
            _lastTimestampMark = currentTimestamp;
            var goingUp = maxValue >= _lastRawDbValue;

            // The scale supplies the rise or fall rate in dB per second for the current level;
            // multiplying by the elapsed time turns it into this frame's step. Example: 120 dB/s
            // over 0.05 s gives a 6 dB step.
            _deltaDbPerSec = MeterTableScale.GetScaledDeltaDb(goingUp, _lastRawDbValue, DisplayType);
            _deltaDbPerSec *= deltaTime;
            // Clamp the step so the display never overshoots the target; rising from -20 toward
            // -18 with a 6 dB step moves only 2 dB.
            if (goingUp)
            {
                _deltaDbPerSec = Math.Min(_deltaDbPerSec, (maxValue - _lastRawDbValue));
            }
            else
            {
                _deltaDbPerSec = Math.Max(_deltaDbPerSec, (maxValue - _lastRawDbValue));
            }

            _lastRawDbValue += _deltaDbPerSec;
            // The peak marker is never drawn below the current bar level.
            _lastPeakDbFrame = Math.Max(maxPeakValue, _lastRawDbValue);

            #region overload6StartTime
            // The +6 dB lamp lights from the displayed level's target, not the smoothed value, and
            // every tick at or above 6 dB restarts the hold timer.
            if (maxValue >= 6)
            {
                _overload6DbState = true;
                _overload6StartTime = currentTimestamp;
            }
            else
            {
                if (_overload6DbState)
                {
                    var over6HoldDurationInS = MeterSettings.Instance.OverloadHoldDuration;
                    var isPseudoInfinity = over6HoldDurationInS.IsPseudoInfinity();
                    // A pseudo-infinite hold setting becomes int.MaxValue seconds, so the lamp in
                    // effect stays lit until the control is reset.
                    var totalSeconds = isPseudoInfinity
                        ? int.MaxValue // in case of infinity
                        : over6HoldDurationInS;

                    // Timestamps are in Stopwatch ticks, so the hold time in seconds is scaled by
                    // Stopwatch.Frequency before comparing.
                    if ((currentTimestamp - _overload6StartTime) > (Stopwatch.Frequency * totalSeconds))
                    {
                        _overload6DbState = false;
                    }
                }
            }
            #endregion

            UpdateDisplay();
        }

        private void CalcMeterHeight()
        {
            var meterValueDb = _lastRawDbValue;
            var ledLevel = MeterTableScale.GetMeterFill(meterValueDb, DisplayType);
            _meterHeight = ledLevel * _displaygapHeight;

            // Keep at least one pixel clear at the top; a full-scale level would otherwise
            // overflow into the lamp row.
            if (_meterHeight > _displaygapHeight - 1)
            {
                _meterHeight = _displaygapHeight - 1; // to stop overflow into pin row
            }

            if (_meterHeight < 0)
            {
                _meterHeight = 0;
            }

            // determine height of Segment rectangle
            var currentMeterGapRectHeight = Math.Ceiling(_displaygapHeight - _meterHeight);
            // Heights are rounded up and written only when they change, which avoids layout work
            // on every timer tick.
            if (currentMeterGapRectHeight != _meterGapRectHeight)
            {
                _meterGapRectHeight = currentMeterGapRectHeight;

                // set the settings for the rectangle (height only)
                if (_meterGapRectHeight > _colourrectHeight)
                {
                    meterbarContent.Value = _colourrectHeight;
                    meterbarGapContent.Value = _meterGapRectHeight - _colourrectHeight;
                }
                else
                {
                    meterbarContent.Value = _meterGapRectHeight;
                    meterbarGapContent.Value = 0;
                }
            }
        }

        private void UpdatePeakHoldValue()
        {
            if (_peakHoldUpdateState)
            {
                // The one-pixel offset keeps the one-pixel marker inside the bar at full scale.
                var peakHoldHeight = MeterTableScale.GetMeterFill(_lastPeakDbFrame, DisplayType) * _displaygapHeight - 1;
                if (peakHoldHeight < 0)
                {
                    peakHoldHeight = 0;
                }

                // The marker lives in the lower view while it fits there; above that it moves to
                // the rectangle in the upper area, with its margin measured from that area's
                // bottom, and only one of the two is shown.
                if (peakHoldHeight <= _meterbarViewHeight - 1)
                {
                    if (_peakHoldUpdateMargin.Bottom != peakHoldHeight || peakHoldRect.Opacity != 1)
                    {
                        peakHoldRectGap.Opacity = 0;
                        peakHoldRect.Opacity = 1;

                        _peakHoldUpdateMargin.Bottom = peakHoldHeight;
                        peakHoldRect.Margin = _peakHoldUpdateMargin;
                    }
                }
                else
                {
                    if (_peakHoldUpdateMargin.Bottom != peakHoldHeight - _meterbarViewHeight || peakHoldRectGap.Opacity != 1)
                    {
                        peakHoldRectGap.Opacity = 1;
                        peakHoldRect.Opacity = 0;

                        _peakHoldUpdateMargin.Bottom = peakHoldHeight - _meterbarViewHeight;
                        peakHoldRectGap.Margin = _peakHoldUpdateMargin;
                    }
                }
            }
        }

        /// <summary>
        /// updates overload indicators based on the current 0dB and 6dB overload states
        /// and publishes these states through Overload0dB and Overload6dB
        /// </summary>
        private void UpdateOverloadIndicators()
        {
            if (_overloadState)
            {
                if (overload0dB.Visibility != Visibility.Visible)
                {
                    overload0dB.Visibility = Visibility.Visible;
                    overload0dBPin.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (overload0dB.Visibility != Visibility.Hidden)
                {
                    overload0dB.Visibility = Visibility.Hidden;
                    overload0dBPin.Visibility = Visibility.Hidden;
                }
            }

            // Publishing the state on every update keeps the read-only properties in step with the
            // lamps even when the visibility does not change.
            SetValue(Overload0dBProperty, _overloadState);

            if (_overload6DbState)
            {
                if (overload6dB.Visibility != Visibility.Visible)
                {
                    overload6dB.Visibility = Visibility.Visible;
                    overload6dBPin.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (overload6dB.Visibility != Visibility.Hidden)
                {
                    overload6dB.Visibility = Visibility.Hidden;
                    overload6dBPin.Visibility = Visibility.Hidden;
                }
            }

            SetValue(Overload6dBProperty, _overload6DbState);
        }

        /// <summary>
        /// Update after settings change
        /// </summary>
        private void UpdateDisplay()
        {
            CalcMeterHeight();
            UpdatePeakHoldValue();
            UpdateOverloadIndicators();
        }

        /// <summary>
        /// initialise the meter bar and start updating
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                _lastRawDbValue = InitDisplayDbVal;
                _lastPeakDbFrame = InitDisplayDbVal;
                UpdateDisplay();

                if (_refreshTimer != null)
                {
                    // Removing before adding keeps one subscription per instance when both Loaded
                    // and IsVisibleChanged fire.
                    _refreshTimer.Tick -= s_refreshTimer_Tick;
                    _refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
        }

        /// <summary>
        /// handle unloading and stop updating
        /// </summary>
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (_refreshTimer != null) _refreshTimer.Tick -= s_refreshTimer_Tick;
        }

        /// <summary>
        /// handle changes of the visibility property - this can avoid extra calculations and thereby lower CPU load
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Runs one update immediately so the bar shows a current level as soon as it
                // becomes visible, without waiting for the next tick.
                s_refreshTimer_Tick(sender, null);
                if (_refreshTimer != null)
                {
                    _refreshTimer.Tick -= s_refreshTimer_Tick;
                    _refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
            else
            {
                // Hidden bars leave the shared timer, so they cost no work until they are shown
                // again.
                if (_refreshTimer != null) _refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }
    }
}
