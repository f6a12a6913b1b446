/*
 * Draws one level-meter bar, made of a level rectangle, a peak marker and an overload indicator,
 * for the entry that BarNo selects in the SingleMeterBars list. Every bar shares one static
 * DispatcherTimer: each bar hooks its tick handler on Loaded and unhooks it on Unloaded. On each
 * tick the bar reads all meter entries of its entry and takes the highest dB of each of the two
 * readings. It then moves the displayed level toward that target at a rate scaled by the elapsed
 * seconds, and calls ShowData, which updates the level, then the peak marker, then the overload
 * indicator. Pixel sizes come from meterGrid's height, which is recorded on each render-size
 * change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.GUIUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.Severity;
using PRIRORA.WpfCustomControls;
using PRIRORA.UtilsLib;
using SingleMeterBarInfo = PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo;


namespace PRIRORA.GUIFramework.Assigner
{
    public partial class SignalMeterBar
    {
        #region Fields
        /// <summary>
        /// Floor and reset value in dB: silent or invalid readings map to it, the per-tick maxima
        /// start from it, and the displayed level is reset to it on load and when a new bar list
        /// arrives.
        /// </summary>
        private const double InitDisplayDbVal = -43.0;
        /// <summary>
        /// In lazy mode, a small level change is applied once more than this many changes have been
        /// deferred.
        /// </summary>
        private const int MaxSkip = 4;
        private double _dbMaxBottom = InitDisplayDbVal;
        private double _dbDisplayAmount = InitDisplayDbVal;
        private readonly List<int> _meterNumbers;
        private int _barNumber;
        private MeterDisplayType _meterDisplayType;
        /// <summary>
        /// _clampLow and _clampHigh are linear amplitudes derived from the dB bounds of the current
        /// display type; see SetMeterDisplayType.
        /// </summary>
        private double _clampLow;
        private double _clampHigh;
        /// <summary>
        /// _currentHeight is the level as a fraction of the meter height, _levelHeight is the
        /// filled height in pixels, and _displayedHeight is the last computed unfilled height in
        /// whole pixels.
        /// </summary>
        private double _currentHeight;
        private double _levelHeight;
        private double _displayedHeight;
        private bool _isOverloaded;
        private bool _doUpdate;
        private long _lastUpdateTime;
        private long _lastTickTime;
        private int _skipCount;
        private bool _largeScale;
        private bool _lazyUpdate;
        private double _meterHeight;
        /// <summary>
        /// Mirrors whether PeakHoldVisibility is Visible; the peak marker is moved only while this
        /// is set.
        /// </summary>
        private bool _doRefresh = true;
        private readonly List<SingleMeterBarInfo> _singleMeterBarList = new List<SingleMeterBarInfo>();
        /// <summary>
        /// Thickness is a struct, so this copy is changed and then assigned back to
        /// bottommarker.Margin.
        /// </summary>
        private Thickness _bottomPort = new Thickness(2, 0, 2, 0);

        /// <summary>
        /// Shared by all bars and created by the first bar constructed, so the interval from
        /// TeltanexContext.firstTimer is read only once.
        /// </summary>
        private static DispatcherTimer s_refreshTimer;
        #endregion

        #region -Ctor-
        public SignalMeterBar()
        {
            _meterNumbers = new List<int>();
            // Compact matches the LargeScale default of false, so the clamp bounds are valid
            // before any property is set.
            SetMeterDisplayType(MeterDisplayType.Compact);
            InitializeComponent();
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(TeltanexContext.firstTimer),
                    IsEnabled = true
                };                
            }
        }
        #endregion

        #region BarNo
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register("BarNo",
                                        typeof(int),
                                        typeof(SignalMeterBar),
                                        new UIPropertyMetadata(-1,
                                                               OnBarNoPropertyChanged));

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var bar = (SignalMeterBar)source;
            // Only the index is stored here; visibility and the label are worked out when
            // SingleMeterBars changes, so BarNo must be set before the list for the bar to show.
            bar._barNumber = bar.BarNo;
        }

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
        #endregion
   
        #region SingleMeterBars
        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars",
                                        typeof(List<SingleMeterBarInfo>),
                                        typeof(SignalMeterBar),
                                        new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var bar = (SignalMeterBar)source;
            bar._singleMeterBarList.Clear();
            // A null list, or an index outside the new list, collapses the bar; the default BarNo
            // of -1 always does.
            if (bar.SingleMeterBars == null)
            {
                bar.Visibility = Visibility.Collapsed;
                return;
            }

            // Copies the list of bars
            bar._singleMeterBarList.AddRange(bar.SingleMeterBars.ToArray());

            if (bar._barNumber < 0 || bar._barNumber >= bar._singleMeterBarList.Count)
            {
                bar.Visibility = Visibility.Collapsed;
                return;
            }

            // Zero makes the next deferred level change in UpdateLevel count as older than 0.2
            // seconds.
            bar._lastUpdateTime = 0;

            if (bar.MeterInfo != null)
            {
                bar.textBlock.Text = bar.MeterInfo.Label;
                bar._meterNumbers.Clear();
                foreach (var entry in bar.MeterInfo.MeterEntries)
                {
                    bar._meterNumbers.Add(entry.MeterNum);
                }
            }
            // Restarts the displayed level from the floor, so the new bar rises from the bottom.
            bar._dbDisplayAmount = InitDisplayDbVal;
            bar.ShowData();
            bar.Visibility = Visibility.Visible;
        }
        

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
        #endregion

        #region LargeScale
        public static readonly DependencyProperty LargeScaleProperty =
            DependencyProperty.Register("LargeScale",
                                        typeof(bool),
                                        typeof(SignalMeterBar),
                                        new UIPropertyMetadata(false,
                                                               OnLargeScaleChanged));

        private static void OnLargeScaleChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var bar = (SignalMeterBar)source;
            bar._largeScale = bar.LargeScale;
            // LargeScale true selects Standard and false selects Compact; ShowData then redraws at
            // once with the new scale.
            bar.SetMeterDisplayType(bar._largeScale ? MeterDisplayType.Standard : MeterDisplayType.Compact);
            bar.ShowData();
        }

        public bool LargeScale
        {
            get
            {
                return (bool)GetValue(LargeScaleProperty);
            }
            set
            {
                SetValue(LargeScaleProperty, value);
            }
        }
        #endregion

        #region Overload
        public static readonly DependencyProperty OverloadProperty =
            DependencyProperty.Register("Overload",
                                        typeof(bool),
                                        typeof(SignalMeterBar),
                                        new UIPropertyMetadata(false));

        /// <summary>
        /// Read-only to callers; UpdateOverload sets it through SetValue whenever the shown
        /// overload state changes.
        /// </summary>
        public bool Overload
        {
            get
            {
                return (bool)GetValue(OverloadProperty);
            }
        }
        #endregion
        
        #region PeakHoldVisibility
        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register("PeakHoldVisibility",
                                        typeof(Visibility),
                                        typeof(SignalMeterBar),
                                        new UIPropertyMetadata(Visibility.Visible,
                                                               OnPeakHoldVisibilityChanged));

        private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var bar = (SignalMeterBar)source;
            // Hiding the peak marker stops its position updates; it does not move again until the
            // property turns Visible.
            bar._doRefresh = bar.PeakHoldVisibility == Visibility.Visible;
        }

        public Visibility PeakHoldVisibility
        {
            get { return (Visibility)GetValue(PeakHoldVisibilityProperty); }
            set { SetValue(PeakHoldVisibilityProperty, value); }
        }
        #endregion
        
        #region ShowOverload
        public static readonly DependencyProperty ShowOverloadProperty =
            DependencyProperty.Register("ShowOverload",
                                        typeof(bool),
                                        typeof(SignalMeterBar),
                                        new UIPropertyMetadata(false));

        public bool ShowOverload
        {
            get
            {
                return (bool)GetValue(ShowOverloadProperty);
            }
            set
            {
                SetValue(ShowOverloadProperty, value);
            }
        }
        #endregion

        #region LazyUpdate
        public static readonly DependencyProperty LazyUpdateProperty =
            DependencyProperty.Register("LazyUpdate",
                                        typeof(bool),
                                        typeof(SignalMeterBar),
                                        new UIPropertyMetadata(false,
                                                               OnLazyUpdateChanged));

        private static void OnLazyUpdateChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var bar = (SignalMeterBar)source;
            bar._lazyUpdate = bar.LazyUpdate;
        }

        public bool LazyUpdate
        {
            get { return (bool)GetValue(LazyUpdateProperty); }
            set { SetValue(LazyUpdateProperty, value); }
        }
        #endregion

        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                // Null when BarNo is negative or past the end of the copied list; the tick treats
                // that as having no meter to read.
                if (_barNumber >= 0 && _barNumber < _singleMeterBarList.Count)
                    return _singleMeterBarList[_barNumber];
                return null;
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Until the first size change this is zero, so every computed height is zero.
            _meterHeight = meterGrid.ActualHeight;
            ShowData();
        }

        private void SetMeterDisplayType(MeterDisplayType meterDisplayType)
        {
            _meterDisplayType = meterDisplayType;
            // 10^(0.05·dB) turns a dB value into a linear amplitude, the inverse of the 20·log10
            // used in the tick; for example, -40 dB gives 0.01.
            _clampLow = Math.Pow(10, 0.05 * ComponentProvider.OrderTreeNode(_meterDisplayType));
            _clampHigh = Math.Pow(10, 0.05 * ComponentProvider.DisableBookmark(_meterDisplayType));
        }

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Paired with DisableNode in the finally block, so the second call still runs if
                // reading the meters throws.
                ControlProviderPaneSite.CloseConfig("SignalMeterBar.RefreshTimerTick");
                double maxDb = InitDisplayDbVal;
                double maxDbBottom = InitDisplayDbVal;

                //Obtain info from Mapping
                if (MeterInfo != null && IsVisible)
                {
                    _isOverloaded = false;
                    double[] values = new double[2];
                    foreach (var meterNumber in MeterInfo.MeterEntries)
                    {
                        values = AddinLayout.DisconnectServer(meterNumber.MeterNum, meterNumber.MeterType);
                        double valDb;

                        // Log10 of zero or of a negative number is not finite, so such readings
                        // and NaN fall back to the floor; otherwise, for example, a second reading
                        // of 0.1 gives 20·log10(0.1) = -20 dB.
                        if (double.IsNaN(values[0]) || values[0] <= 0.0)
                        {
                            valDb = InitDisplayDbVal;
                        }
                        else
                        {
                            // Only the first reading goes through LoadMenuItem with the linear
                            // bounds before conversion; the second reading is converted as it is.
                            valDb = 20.0 * Math.Log10(DockingPaneConverterPaneSite.LoadMenuItem(values[0], _clampLow, _clampHigh));
                        }

                        double valDb2;

                        if (double.IsNaN(values[1]) || values[1] <= 0.0)
                        {
                            valDb2 = InitDisplayDbVal;
                        }
                        else
                        {
                            valDb2 = 20.0 * Math.Log10(values[1]);
                        }

                        // Because the maxima start from the floor, they never drop below -43 dB,
                        // and the highest entry drives the bar.
                        maxDb = Math.Max(maxDb, valDb);
                        maxDbBottom = Math.Max(maxDbBottom, valDb2);
                        // Once one entry reports overload, AttachContext is not called for the
                        // remaining entries in this tick.
                        if (!_isOverloaded)
                        {
                            _isOverloaded = AddinLayout.AttachContext(meterNumber.MeterNum, meterNumber.MeterType);
                        }
                    }
                }

                //Update the Display
                {
                    Int64 timestamp = Stopwatch.GetTimestamp();
                    // On the first tick _lastTickTime is zero, so lastsecs is very large and the
                    // step is limited only by the cap below.
                    double lastsecs = (double)(timestamp - _lastTickTime) / Stopwatch.Frequency;
                    _lastTickTime = timestamp;

                    bool increaseSpeed = maxDb >= _dbDisplayAmount;
                    double difference = ComponentProvider.UncheckAddin(increaseSpeed, _dbDisplayAmount, _meterDisplayType);
                    difference *= lastsecs;
                    // The cap stops the level exactly at maxDb. For example, at -30 dB with a
                    // target of -20, a rate of 150 dB/s over 0.1 s gives a step of 15, which is
                    // cut to 10, so the level becomes -20. A negative falling step is capped the
                    // same way by Max.
                    if (increaseSpeed)
                    {
                        difference = Math.Min(difference, maxDb - _dbDisplayAmount);
                    }
                    else
                    {
                        difference = Math.Max(difference, maxDb - _dbDisplayAmount);
                    }

                    _dbDisplayAmount += difference;

                    // The peak marker is never drawn below the current level.
                    _dbMaxBottom = Math.Max(maxDbBottom, _dbDisplayAmount);
                    ShowData();
                }
            }
            finally
            {
                ControlProviderPaneSite.DisableNode();
            }
        }

        private void UpdateLevel()
        {
            // Keeps the previous fraction so that lazy mode can measure how far the level moved
            // since the last call.
            double oldDamageExtentHeight = _currentHeight;
            _currentHeight = ComponentProvider.IncreasePane(_dbDisplayAmount, _meterDisplayType);

            _levelHeight = _currentHeight * _meterHeight;
            // The filled height is kept between 0 and one pixel less than the full height.
            if (_levelHeight > _meterHeight - 1)
                _levelHeight = _meterHeight - 1;
            if (_levelHeight < 0)
                _levelHeight = 0;

            //Check if value has changed
            double newDamageExtentHeight = Math.Ceiling(_meterHeight - _levelHeight);
            if (newDamageExtentHeight != _displayedHeight)
            {
                _displayedHeight = newDamageExtentHeight;
                //Check if enough change since last real update to update the control
                if (!_lazyUpdate)
                {
                    _doUpdate = true;
                }
                else
                {
                    // A move of more than 0.05 of the full height since the previous call, or more
                    // than MaxSkip deferred changes, forces the update; otherwise the change is
                    // counted as deferred.
                    if (Math.Abs(oldDamageExtentHeight - _currentHeight) > 0.05 || _skipCount > MaxSkip)
                    {
                        _skipCount = 0;
                        _doUpdate = true;
                    }
                    _skipCount++;
                }
            }

            // && binds tighter than ||, so a deferred change is applied anyway once 0.2 seconds
            // have passed since the last applied update.
            if (_doUpdate || (_skipCount > 0) && ((Stopwatch.GetTimestamp() - _lastUpdateTime) > (Stopwatch.Frequency * 0.2)))
            {
                _lastUpdateTime = Stopwatch.GetTimestamp();
                _skipCount = 0;
                // levelRectangle.Value receives the unfilled height, not the level.
                levelRectangle.Value = _displayedHeight;
                _doUpdate = false;
            }
        }

        private void UpdatePeakMarker()
        {
            if (_doRefresh)
            {
                // The marker's bottom margin is the peak height in pixels minus one, floored at
                // zero.
                double topAmt = ComponentProvider.IncreasePane(_dbMaxBottom, _meterDisplayType) * _meterHeight - 1;
                if (topAmt < 0) topAmt = 0;
                // The margin is reassigned only when it changes, so an unchanged peak leaves the
                // marker untouched.
                if (_bottomPort.Bottom != topAmt)
                {
                    _bottomPort.Bottom = topAmt;
                    bottommarker.Margin = _bottomPort;
                }
            }
        }

        private void UpdateOverload()
        {
            // The indicator needs both an overload reported on the last tick and ShowOverload
            // enabled; while it is shown the label turns maroon, otherwise the label is white and
            // the line and text are hidden.
            bool overload = _isOverloaded && ShowOverload;
            if (overload)
            {
                overloadLine.Visibility = Visibility.Visible;
                overloadText.Visibility = Visibility.Visible;
                if (textBlock.Foreground != Brushes.Maroon)
                {
                    textBlock.Foreground = Brushes.Maroon;
                }
            }
            else
            {
                if (overloadLine.Visibility != Visibility.Hidden)
                {
                    overloadLine.Visibility = Visibility.Hidden;
                    overloadText.Visibility = Visibility.Hidden;
                }
                if (textBlock.Foreground != Brushes.White)
                {
                    textBlock.Foreground = Brushes.White;
                }
            }
            // Writes only on a change, so Overload change notifications fire only on real
            // transitions.
            if (Overload != overload)
            {
                SetValue(OverloadProperty, overload);
            }
        }

        private void ShowData()
        {
            UpdateLevel();
            UpdatePeakMarker();
            UpdateOverload();
        }
        
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Each loaded bar adds its own handler to the shared timer and OnUnload removes
                // it, so only bars that are loaded get refreshed.
                s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
            _dbDisplayAmount = InitDisplayDbVal;
            ShowData();
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }
    }

}
