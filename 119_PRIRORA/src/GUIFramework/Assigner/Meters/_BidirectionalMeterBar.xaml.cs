/*
 * Drives one WPF meter bar that shows a signed dB level growing up or down from its centre. The
 * bar shows entry BarNo of SingleMeterBars and collapses itself when the list is null or the index
 * is out of range. One static DispatcherTimer is shared by all instances, and each loaded, visible
 * bar subscribes to it. On every tick the bar turns the raw values of its meter entries into dB,
 * keeps the one farthest from zero and redraws. UpdateMeterContents then turns that dB value into
 * heights for the two half-bars.
 */
namespace GUIFramework.Assigner.Meters
{
    using static PRIRORA.DisplayUtils.MeterFormatConverter;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.NetworkTypes.Enums.Displays;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    internal partial class BidirectionalMeterBar
    {
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register(
                nameof(BarNo),
                typeof(int),
                typeof(BidirectionalMeterBar),
                new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register(
                nameof(SingleMeterBars),
                typeof(List<SingleMeterBarInfo>),
                typeof(BidirectionalMeterBar),
                new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        /// <summary>
        /// Own copy of the bound list, refilled on every SingleMeterBars or BarNo change, which is
        /// the list MeterInfo indexes.
        /// </summary>
        private readonly List<SingleMeterBarInfo> _myMeterInfos = new List<SingleMeterBarInfo>();
        /// <summary>
        /// Created by the first constructed instance and reused by later ones; each instance only
        /// adds or removes its own Tick handler.
        /// </summary>
        private static System.Windows.Threading.DispatcherTimer s_refreshTimer = null;

        private MeterDisplayType _currentMeterDisplayType = MeterDisplayType.VuMeterExt;
        private int _barNo = -1;

        /// <summary>
        /// Constructor
        /// </summary>
        public BidirectionalMeterBar()
        {
            InitializeComponent();
            if (null == s_refreshTimer)
            {
                s_refreshTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs);
                s_refreshTimer.IsEnabled = true;
            }
        }

        /// <summary>
        /// Null while _barNo lies outside the copied list, in which case the tick handler draws a 0
        /// dB level.
        /// </summary>
        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                return (_barNo >= 0 && _barNo < _myMeterInfos.Count)
                    ? _myMeterInfos[_barNo]
                    : null;
            }
        }

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            BidirectionalMeterBar me = (BidirectionalMeterBar)source;
            // The field must be set before the list is rebuilt, because the rebuild checks _barNo
            // to decide visibility.
            me._barNo = me.BarNo;
            if (null != me.SingleMeterBars)
                OnSingleMeterBarsPropertyChanged(source, e);
        }

        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            BidirectionalMeterBar me = (BidirectionalMeterBar)source;
            me._myMeterInfos.Clear();

            if (null == me.SingleMeterBars)
            {
                me.Visibility = Visibility.Collapsed;
                return;
            }

            me._myMeterInfos.AddRange(me.SingleMeterBars.ToArray());
            if (me._barNo < 0 || me._barNo >= me._myMeterInfos.Count)
            {
                me.Visibility = Visibility.Collapsed;
                return;
            }

            // Each new selection starts at 0 dB until the next timer tick supplies a measured
            // level.
            me._currentDbValue = INIT_DISPLAY_DB_VAL;
            me.UpdateMeterContents();
            me.Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Both halves are sized against half the grid height; until this first runs,
            // _halfHeight is 0 and every computed size is 0.
            _halfHeight = MeterGrid.ActualHeight / 2;
            UpdateMeterContents();
        }

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double maxMeterValue = 0;

            if (null != MeterInfo && IsVisible)
            {
                double rawMeterVal, curMeterVal;

                foreach (var meter in MeterInfo.MeterEntries)
                {
                    rawMeterVal = MeterSlots.GetRawMeterValue(meter);
                    // Zero, negative and NaN readings are shown as 0 dB instead of being passed to
                    // Log10, which would return negative infinity or NaN.
                    if (double.IsNaN(rawMeterVal) || rawMeterVal <= 0.0)
                        curMeterVal = 0.0;
                    else
                        curMeterVal = 20 * Math.Log10(rawMeterVal);

                    // Keeps the level farthest from 0 dB in either direction, so entries at -6 dB
                    // and -20 dB show as -20.
                    if (Math.Abs(maxMeterValue) < Math.Abs(curMeterVal))
                        maxMeterValue = curMeterVal;
                }
            }

            _currentDbValue = maxMeterValue;
            UpdateMeterContents();
        }

        private void UpdateMeterContents()
        {
            _ratio = MeterTableScale.GetMeterFill(
                _currentDbValue,
                _currentMeterDisplayType,
                null);

            // Example: a fill ratio of 0.3 with a half height of 50 gives 15, clamped to the range
            // 0 to 50, so intVal is ceil(50 - 15) = 35.
            _visibleRatio = _ratio*_halfHeight;
            if (_visibleRatio>_halfHeight)
            {
                _visibleRatio = _halfHeight;
            }
            if (_visibleRatio<0)
            {
                _visibleRatio = 0;
            }
            double intVal = Math.Ceiling(_halfHeight-_visibleRatio);

            // Exactly 0 dB fills both halves to the half height and writes them on every call,
            // unlike the two branches below, which write only on change.
            if (System.Math.Abs(_currentDbValue)==0)
            {
                _contractionSize2 = _halfHeight;
                _contractionSize = _halfHeight;
                _equalize = true;
            }
            else if (_currentDbValue>0)
            {
                // Positive levels only change the upper half; the lower one is reset to the half
                // height. Values are written only when the rounded size changes or the other half
                // is not yet full, which avoids redundant sets on each tick.
                if (intVal !=_contractionSize2 || _contractionSize != _halfHeight)
                {
                    _contractionSize2 = intVal;
                    _contractionSize = _halfHeight;
                    _equalize = true;
                }
            }
            else if (intVal!=_contractionSize || _contractionSize2 != _halfHeight)
            {
                _contractionSize2 = _halfHeight;
                _contractionSize = intVal;
                _equalize = true;
            }

            // ShiftedMeter takes _contractionSize2 and ShiftedMeter2 takes _contractionSize;
            // clearing the flag means a later call writes only when a branch above sets it again.
            if (_equalize)
            {
                ShiftedMeter.Value = _contractionSize2;
                ShiftedMeter2.Value = _contractionSize;
                _equalize = false;
            }

        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                _currentDbValue = INIT_DISPLAY_DB_VAL;
                UpdateMeterContents();

                if (null != s_refreshTimer)
                {
                    // Removing the handler before adding it leaves a single subscription on the
                    // shared timer when both Loaded and a visibility change fire for the same bar.
                    s_refreshTimer.Tick -= s_refreshTimer_Tick;
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (null != s_refreshTimer)
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                _currentDbValue = INIT_DISPLAY_DB_VAL;
                UpdateMeterContents();
                if (null != s_refreshTimer)
                {
                    s_refreshTimer.Tick -= s_refreshTimer_Tick;
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
                return;
            }

            // Hidden bars stop receiving ticks; they resubscribe and reset to 0 dB when they
            // become visible again.
            if (null != s_refreshTimer)
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
        }

        #region Local Implementation

        private const double INIT_DISPLAY_DB_VAL = 0;
        private double _currentDbValue;
        private double _visibleRatio;
        private double _ratio;
        private double _contractionSize;
        private double _halfHeight;
        private double _contractionSize2;
        private bool _equalize;

        #endregion
    }
}
