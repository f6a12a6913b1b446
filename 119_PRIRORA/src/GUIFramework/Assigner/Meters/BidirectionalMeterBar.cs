/*
 * Draws a meter bar that grows upward from its centre for positive dB values and downward for
 * negative ones, by sizing masks over the upper and lower halves of barGrid. A static
 * DispatcherTimer, created by the first instance, drives every bar that has attached its handler.
 * On each tick a visible bar reads raw levels for the entries of its selected SingleMeterBarInfo,
 * converts the strongest to dB and redraws. BarNo selects the entry of SingleMeterBars to show,
 * and the bar is hidden when the list is null or the index is out of range.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.MeterSlotsLib;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Implements a bidirectional bar meter that extends up or down from its centre.
    /// </summary>
    internal partial class BidirectionalMeterBar : MeterBarControl
    {
        /// <summary>
        /// Shared by all instances of this class and never stopped here, so a bar starts or stops
        /// receiving ticks only by attaching or detaching its handler.
        /// </summary>
        private static DispatcherTimer s_refreshTimer = null;

        public BidirectionalMeterBar()
        {
            InitializeComponent();

            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs);
                s_refreshTimer.IsEnabled = true;
            }
        }

        /// <summary>
        /// Private copy of the SingleMeterBars list, so later edits to the bound list have no
        /// effect until the property is set again.
        /// </summary>
        readonly List<SingleMeterBarInfo> _singleMeterBars = new List<SingleMeterBarInfo>();

        // Bar to display (used to index _singleMeterBars)
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register(nameof(BarNo), typeof(int), typeof(BidirectionalMeterBar),
                new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        /// <summary>
        /// Null when BarNo is -1 (the default) or beyond the copied list, which makes each tick
        /// draw 0 dB.
        /// </summary>
        private SingleMeterBarInfo MeterInfo =>
            _barNo >= 0 && _barNo < _singleMeterBars.Count
                ? _singleMeterBars[_barNo]
                : null;

        private static void OnBarNoPropertyChanged(
            DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var obj = (BidirectionalMeterBar)source;
            // Only caches the index. Visibility is re-evaluated only when SingleMeterBars changes,
            // and the new selection shows from the next tick.
            obj._barNo = obj.BarNo;
        }

        public int BarNo
        {
            get => (int)GetValue(BarNoProperty);
            set => SetValue(BarNoProperty, value);
        }

        // List of single meter bars to use when computing meter bar sizes
        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register(nameof(SingleMeterBars), typeof(List<SingleMeterBarInfo>), typeof(BidirectionalMeterBar),
                new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        private static void OnSingleMeterBarsPropertyChanged(
            DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var obj = (BidirectionalMeterBar)source;

            obj._singleMeterBars.Clear();

            if (obj.SingleMeterBars == null)
            {
                obj.Visibility = Visibility.Hidden;
                return;
            }

            obj._singleMeterBars.AddRange(obj.SingleMeterBars.ToArray());

            if (obj._barNo < 0 || obj._barNo >= obj._singleMeterBars.Count)
            {
                obj.Visibility = Visibility.Hidden;
                return;
            }
            // Starts at 0 dB, which fully masks both halves, until the next tick reads real
            // values.
            obj._meterDbVal = 0.0;

            obj.UpdateMeterBar();
            obj.Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get => (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty);
            set => SetValue(SingleMeterBarsProperty, value);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Each half of the grid gets half the height because the bar grows from the centre.
            // Before the first layout this is 0 and nothing shows.
            _maxBarLength = barGrid.ActualHeight / 2;

            this.UpdateMeterBar();
        }

        private void s_refreshTimer_Tick(Object sender, EventArgs e)
        {
            // Stays 0 dB when no bar is selected or the control is hidden, which blanks the
            // display.
            var meterValue = 0.0;
            if (MeterInfo != null && this.IsVisible)
            {
                // Find the maximum meter value
                foreach (var meterEntry in MeterInfo.MeterEntries)
                {
                    var meterNum = MeterSlots.GetRawMeterValue(meterEntry);

                    double meterDbVal;
                    // Non-positive or NaN levels have no logarithm, so they count as 0 dB, the
                    // same result as a level of exactly 1.0.
                    if (Double.IsNaN(meterNum) || meterNum <= 0)
                    {
                        meterDbVal = 0;
                    }
                    else
                    {
                        meterDbVal = 20 * Math.Log10(meterNum);
                    }

                    // Keeps the level with the largest magnitude whatever its sign. For example,
                    // raw 0.25 (about -12.04 dB) beats raw 2.0 (about 6.02 dB). On a tie the
                    // earlier entry wins because the comparison is strict.
                    if (Math.Abs(meterValue) < Math.Abs(meterDbVal))
                    {
                        meterValue = meterDbVal;
                    }
                }
            }

            _meterDbVal = meterValue;

            UpdateMeterBar();
        }

        private void UpdateMeterBar()
        {
            _meterFill = MeterTableScale.GetMeterFill(
                _meterDbVal, _displayType);

            // Converts the fill to pixels of one half and clamps it to 0..half. For example, a
            // half height of 50 and a fill of 0.3 give a bar of 15 and a mask of ceil(50 - 15) =
            // 35 over the active half.
            _barLength = _meterFill * _maxBarLength;
            if (_barLength > _maxBarLength) _barLength = _maxBarLength;
            if (_barLength < 0) _barLength = 0;

            var meterHeight = Math.Ceiling(_maxBarLength - _barLength);

            // Exactly 0 dB masks both halves and is always written. The other branches fully mask
            // the inactive half and rewrite only when a length differs.
            if (_meterDbVal == 0.0)
            {
                _upperMaskLength = _maxBarLength;
                _lowerMaskLength = _maxBarLength;
                _masksChanged = true;
            }
            else if (_meterDbVal > 0.0 && (meterHeight != _upperMaskLength || _lowerMaskLength != _maxBarLength))
            {
                _upperMaskLength = meterHeight;
                _lowerMaskLength = _maxBarLength;
                _masksChanged = true;
            }
            else if (_meterDbVal < 0.0 && (meterHeight != _lowerMaskLength || _upperMaskLength != _maxBarLength))
            {
                _upperMaskLength = _maxBarLength;
                _lowerMaskLength = meterHeight;
                _masksChanged = true;
            }

            if (_masksChanged)
            {
                upperBarMask.Value = _upperMaskLength;
                lowerBarMask.Value = _lowerMaskLength;
                _masksChanged = false;
            }
        }

        //
        // Event handlers
        //
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible)
            {
                _meterDbVal = 0.0;
                UpdateMeterBar();

                // This handler is also added in OnVisibilityChanged, so any existing subscription
                // is removed first and the bar stays subscribed once.
                if (s_refreshTimer != null)
                {
                    // A newly created delegate still removes the earlier one, because delegates
                    // compare equal by target and method.
                    s_refreshTimer.Tick -= new System.EventHandler(s_refreshTimer_Tick);
                    s_refreshTimer.Tick += new System.EventHandler(s_refreshTimer_Tick);
                }
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
                s_refreshTimer.Tick -= new System.EventHandler(s_refreshTimer_Tick);
        }

        private void OnVisibilityChanged(
            object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                // Redraws at 0 dB at once, so a bar that was hidden does not show its old level
                // before the next tick.
                _meterDbVal = 0.0;
                UpdateMeterBar();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= new System.EventHandler(s_refreshTimer_Tick);
                    s_refreshTimer.Tick += new System.EventHandler(s_refreshTimer_Tick);
                }
            }
            else
            {
                if (s_refreshTimer != null)
                    s_refreshTimer.Tick -= new System.EventHandler(s_refreshTimer_Tick);
            }
        }

        //
        // Member variables
        //
        private const double INIT_DISPLAY_DB_VAL = 0;

        /// <summary>
        /// -1 matches the BarNo default and means no bar is selected.
        /// </summary>
        private int _barNo = -1;

        private double _meterDbVal = INIT_DISPLAY_DB_VAL;

        /// <summary>
        /// Fixed to the bidirectional scale and passed to MeterTableScale.GetMeterFill on every
        /// redraw.
        /// </summary>
        private MeterDisplayType _displayType = MeterDisplayType.Bidirectional;

        private double _meterFill = INIT_DISPLAY_DB_VAL;
        private double _barLength = 0;
        private double _maxBarLength = 0;
        private double _upperMaskLength;
        private double _lowerMaskLength;
        /// <summary>
        /// Set when new mask lengths are computed and cleared once they are written to the masks.
        /// </summary>
        private bool _masksChanged;
    }
}
