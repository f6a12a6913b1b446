/*
 * Drives a signal-level bar meter that smooths the loudest of several meter entries, draws a
 * peak-hold marker and shows 0 dB and 6 dB overload indicators. A static DispatcherTimer, created
 * by the first instance, calls s_refreshTimer_Tick on every instance that has subscribed. The tick
 * reads raw and peak linear values, converts them to dB and moves the displayed value toward the
 * target at a rate scaled by elapsed time. It then calls UpdateMeterBar, which sets the cover
 * masks, the peak-hold marker and the overload indicators in that order. Subscription is added on
 * load or when the control becomes visible, and removed on unload or when it is hidden.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace GUIFramework.Assigner.Meters;

/// <summary>
/// Interaction logic for the overloadable signal meter bar.
/// </summary>
partial class OverloadableSignalMeterBar : MeterBarControl
{
    /// <summary>
    /// Meter value when display is set to -43dB.
    /// </summary>
    private const double InitDisplayDbVal = -43.0;
    /// <summary>
    /// Display type.
    /// </summary>
    private const MeterDisplayType DisplayType = MeterDisplayType.Signal;
    /// <summary>
    /// Minimum meter value, as a linear (not decibel) value.
    /// </summary>
    private readonly double _minLinVal = Math.Pow(10.0, 0.05 * MeterTableScale.MinScaleVal(DisplayType));
    /// <summary>
    /// Maximum meter value, as a linear (not decibel) value.
    /// </summary>
    private readonly double _maxLinVal = Math.Pow(10.0, 0.05 * MeterTableScale.MaxScaleVal(DisplayType));

    /// <summary>
    /// Shared timer driving the meter refresh.
    /// </summary>
    static System.Windows.Threading.DispatcherTimer? s_refreshTimer = null;
    /// <summary>
    /// List of single meter bar information.
    /// </summary>
    private readonly List<SingleMeterBarInfo> _meterBarInfos = new List<SingleMeterBarInfo>();
    private int _barNo;
    private double _meterFill;
    private double _fillHeight;
    private bool _peakHoldVisible = true;
    private double _displayDbVal = InitDisplayDbVal;
    private double _peakDisplayDbVal = InitDisplayDbVal;
    private bool _overload0dB = false;
    /// <summary>
    /// Stopwatch timestamp of the previous tick, used to turn the smoothing rate into a per-tick
    /// step; it starts at zero.
    /// </summary>
    private long _ticksSinceClearSw = 0;
    private bool _overload6dB = false;
    /// <summary>
    /// Stopwatch timestamp of the last tick whose loudest value reached 6 dB; the 6 dB hold time is
    /// measured from here.
    /// </summary>
    private long _ticksSinceElapsedSw = 0;
    /// <summary>
    /// Total drawable height, the bar grid plus the clip grid, set in OnRenderSizeChanged.
    /// </summary>
    private double _maxMeterBarHeight;
    /// <summary>
    /// Last mask height written to the covers, kept so unchanged heights skip the UI writes.
    /// </summary>
    private double _backMeterBarHeight;
    private double _barHeightDimension;
    private double _clipMeterHeight;
    /// <summary>
    /// One margin value shared by both peak-hold elements; only Bottom is changed, and because
    /// Thickness is a struct, each assignment to Margin hands over a copy.
    /// </summary>
    private Thickness _markerBarMeterMargin = new Thickness(2.0, 0, 2.0, 0);

    /// <summary>
    /// Constructor.
    /// </summary>
    public OverloadableSignalMeterBar()
    {
        InitializeComponent();

        if (s_refreshTimer == null)
        {
            // The timer is static, so every instance of this class shares one timer at Send
            // priority, and it is left running; instances attach and detach their Tick handlers
            // instead of starting or stopping it.
            s_refreshTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Send);
            s_refreshTimer.Interval = System.TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs);
            s_refreshTimer.IsEnabled = true;
        }
    }

    /// <summary>
    /// Selects the meter that shall be displayed by this MeterControl.
    /// </summary>
    public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register("BarNo",
        typeof(int), typeof(OverloadableSignalMeterBar), new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

    private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        OverloadableSignalMeterBar meterBarControl = (OverloadableSignalMeterBar)source;
        // Caches the index, then reruns the list handler so visibility and the display reset are
        // worked out again for the new index; that handler does not read e.
        meterBarControl._barNo = meterBarControl.BarNo;
        OnSingleMeterBarsPropertyChanged(source, e);
    }

    /// <summary>
    /// Get/set zero-based index of the meter that shall be monitored by this
    /// meterbar.
    /// </summary>
    public int BarNo
    {
        get
        {
            return (int)GetValue(BarNoProperty);
        }
        set
        {
            SetValue(BarNoProperty, value);
        }
    }

    /// <summary>
    /// Dependency property declaration for SingleMeterBars.
    /// </summary>
    public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register("SingleMeterBars",
        typeof(List<SingleMeterBarInfo>), typeof(OverloadableSignalMeterBar), new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

    private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        OverloadableSignalMeterBar meterBarControl = (OverloadableSignalMeterBar)source;
        // Rebuilds the private copy on every change, so later edits to the bound list are not seen
        // until the property is set again.
        meterBarControl._meterBarInfos.Clear();
        if (meterBarControl.SingleMeterBars == null)
        {
            meterBarControl.Visibility = Visibility.Collapsed;
            return;
        }

        meterBarControl._meterBarInfos.AddRange(meterBarControl.SingleMeterBars.ToArray());
        // BarNo defaults to -1, so the control stays collapsed until both a valid index and a list
        // are set.
        if (meterBarControl._barNo < 0 || meterBarControl._barNo >= meterBarControl._meterBarInfos.Count)
        {
            meterBarControl.Visibility = Visibility.Collapsed;
            return;
        }

        // Setting the hold start to zero makes the 6 dB hold look long past, so a held 6 dB state
        // is released on the next tick that stays below 6 dB.
        meterBarControl._ticksSinceElapsedSw = 0;
        meterBarControl._displayDbVal = InitDisplayDbVal;
        meterBarControl.UpdateMeterBar();
        meterBarControl.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Gets or sets the meter information for the meterbar.
    /// </summary>
    public List<SingleMeterBarInfo> SingleMeterBars
    {
        get
        {
            return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty);
        }
        set
        {
            SetValue(SingleMeterBarsProperty, value);
        }
    }

    private SingleMeterBarInfo? MeterInfo
    {
        get
        {
            // Returns null for an out-of-range index, which makes the tick skip reading meters and
            // let the bar fall back toward -43 dB.
            if (_barNo >= 0 && _barNo < _meterBarInfos.Count)
            {
                return _meterBarInfos[_barNo];
            }

            return null;
        }
    }

    /// <summary>
    /// Gets whether meter is overloaded 0dB or greater. This property is exposed in case hosting view wants to react 
    /// on the overload state.
    /// </summary>
    public bool Overload0dB
    {
        get { return (bool)GetValue(Overload0dBProperty); }
    }

    /// <summary>
    /// Dependency property declaration for Overload0dB.
    /// </summary>
    public static readonly DependencyProperty Overload0dBProperty =
        DependencyProperty.Register("Overload0dB", typeof(bool), typeof(OverloadableSignalMeterBar), new UIPropertyMetadata(false));

    /// <summary>
    /// Gets whether meter is overloaded 6dB or greater. This property is exposed in case hosting view wants to react 
    /// on the overload state.
    /// </summary>
    public bool Overload6dB
    {
        get { return (bool)GetValue(Overload6dBProperty); }
    }

    /// <summary>
    /// Dependency property declaration for Overload6dB.
    /// </summary>
    public static readonly DependencyProperty Overload6dBProperty =
        DependencyProperty.Register("Overload6dB", typeof(bool), typeof(OverloadableSignalMeterBar), new UIPropertyMetadata(false));

    /// <summary>
    /// Shows or hides the peak hold.
    /// </summary>
    public Visibility PeakHoldVisibility
    {
        get { return (Visibility)GetValue(PeakHoldVisibilityProperty); }
        set { SetValue(PeakHoldVisibilityProperty, value); }
    }

    /// <summary>
    /// Dependency property declaration for PeakHoldVisibility.
    /// </summary>
    public static readonly DependencyProperty PeakHoldVisibilityProperty =
        DependencyProperty.Register("PeakHoldVisibility", typeof(Visibility), typeof(OverloadableSignalMeterBar), new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

    private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        OverloadableSignalMeterBar meterBarControl = (OverloadableSignalMeterBar)source;
        meterBarControl._peakHoldVisible = (meterBarControl.PeakHoldVisibility == Visibility.Visible);
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        // Heights are read from the laid-out grids, so the bar, mask and marker geometry only
        // becomes valid after the first layout pass.
        _barHeightDimension = barMeterGrid.ActualHeight;
        _clipMeterHeight = clipMeterGrid.ActualHeight;
        _maxMeterBarHeight = _barHeightDimension + _clipMeterHeight;
        UpdateMeterBar();
    }

    private void s_refreshTimer_Tick(object? sender, EventArgs? e)
    {
        double curMaxDispDb = InitDisplayDbVal;
        double curMaxPeakDispDb = InitDisplayDbVal;
        // When there is no meter or the control is hidden, both targets stay at -43 dB and
        // _overload0dB keeps its last value.
        if (MeterInfo != null && IsVisible)
        {
            _overload0dB = false;
            foreach (MeterEntry entry in MeterInfo.MeterEntries)
            {
                double[] rawAndPeak = MeterSlots.GetRawAndPeakMeterValue(entry);
                double curDispDb;
                // NaN, zero or negative raw values cannot be put through a logarithm, so they map
                // to the -43 dB floor.
                if (double.IsNaN(rawAndPeak[0]) || rawAndPeak[0] <= 0.0)
                {
                    curDispDb = InitDisplayDbVal;
                }
                else
                {
                    // The linear value is clamped to the scale range before conversion, e.g. raw
                    // 0.5 gives 20 × log10(0.5) ≈ -6.02 dB; _minLinVal and _maxLinVal are the
                    // scale limits turned back to linear with 10^(dB/20).
                    curDispDb = 20.0 * Math.Log10(RangeLimitHelper.RangeLimit(rawAndPeak[0], _minLinVal, _maxLinVal));
                }

                double peakDispDb;
                if (double.IsNaN(rawAndPeak[1]) || rawAndPeak[1] <= 0.0)
                {
                    peakDispDb = InitDisplayDbVal;
                }
                else
                {
                    peakDispDb = 20.0 * Math.Log10(rawAndPeak[1]);
                }

                curMaxDispDb = Math.Max(curMaxDispDb, curDispDb);
                curMaxPeakDispDb = Math.Max(curMaxPeakDispDb, peakDispDb);

                // Once any entry reports overload, the rest are not queried, so the flag is true
                // if at least one entry is overloaded.
                if (!_overload0dB)
                {
                    _overload0dB = MeterSlots.GetMeterOverload(entry);
                }
            }
        }

        long timestamp = Stopwatch.GetTimestamp();
        // Elapsed seconds since the previous tick. On the first tick, or the first tick after
        // being hidden, this value is large, so the clamp below makes the bar jump straight to the
        // target.
        double elapsedTime = (double)(timestamp - _ticksSinceClearSw) / Stopwatch.Frequency;
        _ticksSinceClearSw = timestamp;

        // The scale supplies a dB-per-second rate chosen by direction and current level, and it is
        // multiplied by the elapsed seconds.
        bool isGoingUp = curMaxDispDb >= _displayDbVal;
        double deltaDb = MeterTableScale.GetScaledDeltaDb(isGoingUp, _displayDbVal, DisplayType);
        deltaDb *= elapsedTime;
        // The clamp keeps the step from passing the target, e.g. display -20, target -10, scaled
        // rise 30 gives min(30, 10) = 10, so the display lands on -10.
        if (isGoingUp)
        {
            deltaDb = Math.Min(deltaDb, curMaxDispDb - _displayDbVal);
        }
        else
        {
            deltaDb = Math.Max(deltaDb, curMaxDispDb - _displayDbVal);
        }

        _displayDbVal += deltaDb;
        // The peak value is never below the smoothed bar, so the marker does not sit under the
        // fill.
        _peakDisplayDbVal = Math.Max(curMaxPeakDispDb, _displayDbVal);

        // Each tick at 6 dB or above restarts the hold, so the indicator stays on for the whole
        // hold duration after the last such reading.
        if (curMaxDispDb >= 6.0)
        {
            _overload6dB = true;
            _ticksSinceElapsedSw = timestamp;
        }
        else if (_overload6dB)
        {
            // Keep overload 6dB state up
            // We use the settings instance directly so we always get updated with potentially new time
            // and the meters are not recreated when changing the hold duration time.
            bool infiniteOverload6dB = Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61;
            // Ticks are compared against Frequency × seconds, e.g. a duration of 2 releases the
            // state once more than 2 seconds of ticks have passed since the last reading of 6 dB
            // or above; a setting of 61 uses int.MaxValue seconds instead.
            if ((timestamp - _ticksSinceElapsedSw) > Stopwatch.Frequency * (infiniteOverload6dB ? int.MaxValue : Singleton<MeterSettings>.Instance.OverloadHoldDuration))
            {
                _overload6dB = false;
            }
        }

        UpdateMeterBar();
    }

    /// <summary>
    /// Will do layout for current meter values. Does not cause update of meter
    /// info.
    /// </summary>
    private void UpdateBarLayout()
    {
        _meterFill = MeterTableScale.GetMeterFill(_displayDbVal, DisplayType);
        // The fill spans bar plus clip height, and it is capped at one pixel below the top and
        // floored at zero, e.g. height 100 and fill 1.2 give 99.
        _fillHeight = _meterFill * _maxMeterBarHeight;
        if (_fillHeight > _maxMeterBarHeight - 1)
        {
            _fillHeight = _maxMeterBarHeight - 1;
        }

        if (_fillHeight < 0)
        {
            _fillHeight = 0;
        }

        // Ceiling keeps the mask on whole pixels, so sub-pixel changes do not cause repeated
        // writes.
        double maskHeight = Math.Ceiling(_maxMeterBarHeight - _fillHeight);
        if (maskHeight != _backMeterBarHeight)
        {
            _backMeterBarHeight = maskHeight;
            // The clip section is covered first and the rest goes onto the bar, e.g. height 100,
            // clip 10 and fill 50 give mask 50, clip cover 10 and bar cover 40; mask 5 gives clip
            // cover 5 and bar cover 0.
            if (_backMeterBarHeight > _clipMeterHeight)
            {
                clipMeterCover.Value = _clipMeterHeight;
                barMeterCover.Value = _backMeterBarHeight - _clipMeterHeight;
            }
            else
            {
                clipMeterCover.Value = _backMeterBarHeight;
                barMeterCover.Value = 0.0;
            }
        }
    }

    /// <summary>
    /// Will adjust the peak hold to the current display value.
    /// </summary>
    private void UpdatePeakHold()
    {
        if (!_peakHoldVisible)
        {
            return;
        }

        // The same fill mapping is used as for the bar, minus one pixel, so the marker lines up
        // with the top of the fill.
        double val = MeterTableScale.GetMeterFill(_peakDisplayDbVal, DisplayType) * _maxMeterBarHeight - 1;
        if (val < 0)
        {
            val = 0;
        }

        // A marker inside the bar grid uses barMeterMaskPeakHold with its bottom margin at val.
        // Above that, barMeterMask is shown in the clip region, offset by the bar height, e.g. bar
        // 90 and val 95 give margin 5.
        if (val <= _barHeightDimension - 1)
        {
            if (_markerBarMeterMargin.Bottom != val)
            {
                barMeterMask.Opacity = 0;
                barMeterMaskPeakHold.Opacity = 1;
                _markerBarMeterMargin.Bottom = val;
                barMeterMaskPeakHold.Margin = _markerBarMeterMargin;
            }
        }
        else if (_markerBarMeterMargin.Bottom != (val - _barHeightDimension))
        {
            barMeterMask.Opacity = 1;
            barMeterMaskPeakHold.Opacity = 0;
            _markerBarMeterMargin.Bottom = val - _barHeightDimension;
            barMeterMask.Margin = _markerBarMeterMargin;
        }
    }

    /// <summary>
    /// Adjusts UI to overload 0dB and 6dB properties.
    /// </summary>
    private void UpdateOverloadIndicators()
    {
        if (_overload0dB)
        {
            // Visibility is written only on a change; Hidden, unlike Collapsed, keeps layout space
            // so the meter does not shift.
            if (overloadIndicator0dB.Visibility != Visibility.Visible)
            {
                overloadIndicator0dB.Visibility = Visibility.Visible;
                overloadIndicator0dBText.Visibility = Visibility.Visible;
            }
        }
        else if (overloadIndicator0dB.Visibility != Visibility.Hidden)
        {
            overloadIndicator0dB.Visibility = Visibility.Hidden;
            overloadIndicator0dBText.Visibility = Visibility.Hidden;
        }

        // The state is pushed into the getter-only dependency properties every tick, so hosting
        // views can bind to or watch the overload state.
        SetValue(Overload0dBProperty, _overload0dB);

        if (_overload6dB)
        {
            if (overloadIndicator6dB.Visibility != Visibility.Visible)
            {
                overloadIndicator6dB.Visibility = Visibility.Visible;
                overloadIndicator6dBText.Visibility = Visibility.Visible;
            }
        }
        else if (overloadIndicator6dB.Visibility != Visibility.Hidden)
        {
            overloadIndicator6dB.Visibility = Visibility.Hidden;
            overloadIndicator6dBText.Visibility = Visibility.Hidden;
        }

        SetValue(Overload6dBProperty, _overload6dB);
    }

    private void UpdateMeterBar()
    {
        UpdateBarLayout();
        UpdatePeakHold();
        UpdateOverloadIndicators();
    }

    private void OnLoad(object sender, RoutedEventArgs e)
    {
        if (IsVisible)
        {
            _displayDbVal = InitDisplayDbVal;
            _peakDisplayDbVal = InitDisplayDbVal;
            // Redraws at the floor before subscribing, so a reloaded meter starts empty instead of
            // showing stale values.
            UpdateMeterBar();

            if (s_refreshTimer != null)
            {
                // Removing before adding keeps one subscription per instance when Loaded fires
                // more than once.
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
                s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
        }
    }

    private void OnUnload(object sender, RoutedEventArgs e)
    {
        if (s_refreshTimer != null)
        {
            s_refreshTimer.Tick -= s_refreshTimer_Tick;
        }
    }

    private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (IsVisible)
        {
            // Running the tick here uses the stale tick timestamp, so the large elapsed time makes
            // the bar jump to the current level.
            s_refreshTimer_Tick(sender, null); // to make it snap immediately to last value
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
                s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
        }
        else if (s_refreshTimer != null)
        {
            s_refreshTimer.Tick -= s_refreshTimer_Tick;
        }
    }
}
