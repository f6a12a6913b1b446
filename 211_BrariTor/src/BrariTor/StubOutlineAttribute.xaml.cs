/*
 * Drives one level-meter bar from a timer shared by every instance: each tick reads the raw values
 * of the selected bar's meter entries through MeterSlots, converts the loudest one to dB and moves
 * the displayed level toward it at a rate scaled by elapsed time. The level is then turned into a
 * pixel height written to UnmutedMeter, and the Overload property is updated. Instances join the
 * shared timer on Load and leave it on Unload. SingleMeterBars and BarNo choose which bar is read,
 * and LargeScale and size changes trigger a redraw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using PRIRORA.DisplayUtils.Converters;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.DisplayUtils.Themes;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib.Ranges;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for StubOutlineAttribute.xaml
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    internal partial class StubOutlineAttribute : UserControl
    {
        /// <summary>
        /// Floor and reset value in dB, used when no valid reading exists and when the bar list is
        /// replaced.
        /// </summary>
        private const double InitDisplayDbVal = -43.0;

        /// <summary>
        /// Static, so all meters tick together from one timer, created by the first instance and
        /// never stopped.
        /// </summary>
        private static DispatcherTimer s_refreshTimer;

        private readonly List<SingleMeterBarInfo> _singleMeterInfos = new List<SingleMeterBarInfo>();

        /// <summary>
        /// Mirror of BarNo, read on every tick without a dependency-property lookup.
        /// </summary>
        private int _lastBarNumber;

        /// <summary>
        /// Stopwatch timestamp of the last write to UnmutedMeter; zero forces the next redraw to
        /// write.
        /// </summary>
        private long _lastChangedTime;

        private MeterDisplayType _meterDisplayType;

        /// <summary>
        /// Linear amplitude, not dB: 10^(dB/20) of the scale's top value, used to clamp raw
        /// readings.
        /// </summary>
        private double _maxDb;

        private double _minDb;

        /// <summary>
        /// Timestamp of the previous tick, giving elapsed seconds for the smoothing step; it starts
        /// at zero, so the first step is limited only by the clamp to the target.
        /// </summary>
        private long _queryTimeLast;

        /// <summary>
        /// Smoothed level in dB that the bar actually shows.
        /// </summary>
        private double _shownDbVal = InitDisplayDbVal;

        private double _meterHolderHeight;

        /// <summary>
        /// Height last written to UnmutedMeter, compared so that only whole-pixel changes cause a
        /// write.
        /// </summary>
        private double _unmutedMeterHeight;

        /// <summary>
        /// Set during a tick if any entry of the bar reported overload.
        /// </summary>
        private bool _wasOverload;

        public StubOutlineAttribute()
        {
            CopyControl(MeterDisplayType.BigMeter);
            InitializeComponent();
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            // Only the first instance creates the timer; later instances reuse it.
            if (s_refreshTimer == null)
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                                 {
                                     Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs),
                                     IsEnabled = true
                                 };
        }

        /// <summary>
        /// Null whenever the bar index is outside the current list, so ticks then let the level
        /// fall toward InitDisplayDbVal.
        /// </summary>
        private SingleMeterBarInfo MeterInfo => _lastBarNumber >= 0 && _lastBarNumber < _singleMeterInfos.Count
                                                    ? _singleMeterInfos[_lastBarNumber]
                                                    : null;

        #region Dependency properties

        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register(
                                        "BarNo",
                                        typeof(int),
                                        typeof(StubOutlineAttribute),
                                        new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (StubOutlineAttribute)source;
            // Only caches the index; visibility is decided when SingleMeterBars changes, against
            // the index current at that moment.
            ctrl._lastBarNumber = ctrl.BarNo;
        }

        public int BarNo
        {
            get => (int)GetValue(BarNoProperty);
            set => SetValue(BarNoProperty, value);
        }

        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register(
            "SingleMeterBars", typeof(List<SingleMeterBarInfo>), typeof(StubOutlineAttribute),
            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        public static readonly DependencyProperty ZoomModeProperty =
            DependencyProperty.Register("ZoomMode", typeof(bool), typeof(StubOutlineAttribute), new PropertyMetadata(false));

        public bool ZoomMode
        {
            get => (bool)GetValue(ZoomModeProperty);
            set => SetValue(ZoomModeProperty, value);
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (StubOutlineAttribute)source;
            // Takes a private copy, so later edits to the bound list are not seen until the
            // property is set again.
            ctrl._singleMeterInfos.Clear();

            if (ctrl.SingleMeterBars == null)
            {
                ctrl.Visibility = Visibility.Hidden;
                return;
            }

            ctrl._singleMeterInfos.AddRange(ctrl.SingleMeterBars.ToArray());

            // An index outside the new list hides the control, for example BarNo still at its
            // default of -1.
            if (ctrl._lastBarNumber < 0 || ctrl._lastBarNumber >= ctrl._singleMeterInfos.Count)
            {
                ctrl.Visibility = Visibility.Hidden;
                return;
            }

            // Resets smoothing and the redraw timestamp so the new bar starts from the floor and
            // is drawn at once.
            ctrl._lastChangedTime = 0;
            ctrl._shownDbVal = InitDisplayDbVal;

            ctrl.UpdateToolbar();
            ctrl.Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get => (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty);
            set => SetValue(SingleMeterBarsProperty, value);
        }

        public static readonly DependencyProperty LargeScaleProperty = DependencyProperty.Register(
            "LargeScale",
            typeof(bool),
            typeof(StubOutlineAttribute),
            new UIPropertyMetadata(false, OnLargeScaleChanged));

        private static void OnLargeScaleChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (StubOutlineAttribute)source;
            // Always recomputes the limits for BigMeter, whatever LargeScale now holds, then
            // redraws.
            ctrl.CopyControl(MeterDisplayType.BigMeter);
            ctrl.UpdateToolbar();
        }

        public bool LargeScale
        {
            get => (bool)GetValue(LargeScaleProperty);
            set => SetValue(LargeScaleProperty, value);
        }

        public static readonly DependencyProperty OverloadProperty = DependencyProperty.Register(
            "Overload",
            typeof(bool),
            typeof(StubOutlineAttribute),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Exposed read-only; only BuildSelection writes it, through SetValue.
        /// </summary>
        public bool Overload => (bool)GetValue(OverloadProperty);

        public static readonly DependencyProperty ShowOverloadProperty =
            DependencyProperty.Register(
                                        "ShowOverload",
                                        typeof(bool),
                                        typeof(StubOutlineAttribute),
                                        new UIPropertyMetadata(false));

        public bool ShowOverload
        {
            get => (bool)GetValue(ShowOverloadProperty);
            set => SetValue(ShowOverloadProperty, value);
        }

        #endregion

        private void CopyControl(MeterDisplayType meterDisplayType)
        {
            _meterDisplayType = meterDisplayType;

            // Converts scale limits from dB to linear amplitude; for example, -60 dB gives 0.001.
            _minDb = Math.Pow(10.0, 0.05 * MeterTableScale.MinScaleVal(_meterDisplayType));
            _maxDb = Math.Pow(10.0, 0.05 * MeterTableScale.MaxScaleVal(_meterDisplayType));
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Cached because RemovePlugin scales the fill fraction by this height.
            _meterHolderHeight = MeterHolderBorder.ActualHeight;

            UpdateToolbar();
        }

        /// <summary>
        /// Runs only while the control is subscribed, which happens between Load and Unload.
        /// </summary>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            var maxHitFraction = InitDisplayDbVal;
            _wasOverload = false;

            if (MeterInfo != null && IsVisible)
                foreach (var meterInfoEntry in MeterInfo.MeterEntries)
                {
                    var val = MeterSlots.GetRawMeterValue(meterInfoEntry);

                    double hitFraction;

                    // Zero, negative or NaN readings count as the floor, because a logarithm of
                    // them has no usable value.
                    if (double.IsNaN(val) || val <= 0.0)
                        hitFraction = InitDisplayDbVal;
                    else
                        hitFraction = 20.0 * Math.Log10(val.RangeLimit(_minDb, _maxDb));

                    // The loudest entry of the bar wins.
                    maxHitFraction = Math.Max(maxHitFraction, hitFraction);

                    if (!_wasOverload)
                        _wasOverload = MeterSlots.GetMeterOverload(meterInfoEntry);
                }

            var currTick = Stopwatch.GetTimestamp();
            // Elapsed time in seconds since the previous tick.
            var timeSinceLast = (currTick - _queryTimeLast) / (double)Stopwatch.Frequency;
            _queryTimeLast = currTick;

            // True when the target is at or above the shown level, so the rising rate is used.
            var isChanges = maxHitFraction >= _shownDbVal;
            var change = MeterTableScale.GetScaledDeltaDb(isChanges, _shownDbVal, _meterDisplayType);
            change *= timeSinceLast;

            // Clamps the step so it never passes the target: shown -20, target -10, step 30 gives
            // a step of 10 and a shown level of -10.
            if (isChanges)
                change = Math.Min(change, maxHitFraction - _shownDbVal);
            else
                change = Math.Max(change, maxHitFraction - _shownDbVal);

            _shownDbVal += change;

            UpdateToolbar();
        }

        private void RemovePlugin()
        {
            // Fill fraction for the shown level times the holder height gives the lit height in
            // pixels.
            var rectHeight = MeterTableScale.GetMeterFill(_shownDbVal, _meterDisplayType) * _meterHolderHeight;

            // Kept between 0 and one pixel below the full height, so the uncovered part is never
            // less than one pixel while the holder has height.
            rectHeight = Math.Min(rectHeight, _meterHolderHeight - 1);
            rectHeight = Math.Max(rectHeight, 0);

            // UnmutedMeter receives the uncovered height: holder 100 with fill 0.5 gives 50.
            var toSetHeight = Math.Ceiling(_meterHolderHeight - rectHeight); // Ceiling so we don't render last pixel

            // Rendering optimization, only render vert pixel changes, otherwise refresh every 0.2 seconds
            var needsUpdate = false;
            if (toSetHeight != _unmutedMeterHeight)
            {
                _unmutedMeterHeight = toSetHeight;
                needsUpdate = true;
            }

            // Also rewrites every 0.2 seconds even without a pixel change.
            if (needsUpdate ||
                Stopwatch.GetTimestamp() - _lastChangedTime > Stopwatch.Frequency * 0.2)
            {
                _lastChangedTime = Stopwatch.GetTimestamp();
                UnmutedMeter.Value = _unmutedMeterHeight;
            }
        }

        private void BuildSelection()
        {
            // Overload is shown only when enabled and seen on the latest tick, so it clears on the
            // next tick without overload.
            var toSetOverload = ShowOverload && _wasOverload;

            // Writes only on a change, avoiding property-change notifications on every tick.
            if (Overload != toSetOverload)
                SetValue(OverloadProperty, toSetOverload);
        }

        private void UpdateToolbar()
        {
            RemovePlugin();
            BuildSelection();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // Subscribing here, and removing the handler in OnUnload, stops the shared timer from
            // driving unloaded controls.
            if (s_refreshTimer != null) s_refreshTimer.Tick += s_refreshTimer_Tick;

            // Restarts from the floor so a reloaded control rises to the current level.
            _shownDbVal = InitDisplayDbVal;
            UpdateToolbar();
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        { 
            if (s_refreshTimer != null) s_refreshTimer.Tick -= s_refreshTimer_Tick;
        }
    }
}
