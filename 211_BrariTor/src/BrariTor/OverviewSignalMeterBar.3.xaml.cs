/*
 * A WPF user control that draws one level meter bar, picked by BarNo from the SingleMeterBars
 * list. All instances share one static DispatcherTimer, which ticks every
 * MeterSettings.MeterUpdateMs; each control attaches its tick handler in OnLoad and detaches it in
 * OnUnload. On each tick the loudest of the bar's meter entries is turned into dB. The shown level
 * then moves toward that value by a step scaled by the time since the last tick. UpdateAll then
 * writes the fill height to _opacityRectangle and the overload flag to the Overload property;
 * changes to BarNo, SingleMeterBars, LargeScale and the render size also run UpdateAll.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.WpfCustomControls;

namespace BrariTor
{
    internal partial class EmulatorSymbolSite : UserControl
    {
        /// <summary>
        /// The default of -1 counts as out of range, so the tick reads no entries until an index
        /// inside the list is set.
        /// </summary>
        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register("BarNo", typeof(int), typeof(EmulatorSymbolSite), new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        public static readonly DependencyProperty SingleMeterBarsProperty        = DependencyProperty.Register("SingleMeterBars", typeof(List<MeterFormatConverter.SingleMeterBarInfo>), typeof(EmulatorSymbolSite), new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        public static readonly DependencyProperty ZoomModeProperty              = DependencyProperty.Register("ZoomMode", typeof(bool), typeof(EmulatorSymbolSite), new PropertyMetadata(false));

        public static readonly DependencyProperty LargeScaleProperty            = DependencyProperty.Register("LargeScale", typeof(bool), typeof(EmulatorSymbolSite), new UIPropertyMetadata(false, OnLargeScaleChanged));

        /// <summary>
        /// Only UpdateOverload writes this, through SetValue; the CLR property below has no setter.
        /// </summary>
        public static readonly DependencyProperty OverloadProperty              = DependencyProperty.Register("Overload", typeof(bool), typeof(EmulatorSymbolSite), new UIPropertyMetadata(false));

        public static readonly DependencyProperty ShowOverloadProperty          = DependencyProperty.Register("ShowOverload", typeof(bool), typeof(EmulatorSymbolSite), new UIPropertyMetadata(false));

        #region members

        /// <summary>
        /// Filled with a copy of SingleMeterBars each time that property changes, so later edits to
        /// the bound list are not seen until the property is set again.
        /// </summary>
        private readonly List<MeterFormatConverter.SingleMeterBarInfo> _meterInfoVector = new List<MeterFormatConverter.SingleMeterBarInfo>();
        private int _meterNo = -1;

        /// <summary>
        /// Returns null when _meterNo is outside the copied list.
        /// </summary>
        private MeterFormatConverter.SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (_meterNo < 0 || _meterNo >= _meterInfoVector.Count)
                {
                    return null;
                }

                return _meterInfoVector[_meterNo];
            }
        }

        private MeterDisplayType _meterScaleType;

        private double _dMeterScaleMin;
        private double _dMeterScaleMax;

        /// <summary>
        /// The shown, smoothed level in dB; it starts at InitMeterValueDb, is reset to it on load
        /// and on list changes, and moves toward each tick's target.
        /// </summary>
        private double _currentValueDb = InitMeterValueDb;
        private long   _lastUpdateTimestamp;

        private const double InitMeterValueDb = -43.0;

        /// <summary>
        /// Static, so one timer serves every instance; each loaded control adds its own Tick
        /// handler.
        /// </summary>
        private static DispatcherTimer _refreshTimer;

        private bool   _isOverload;

        /// <summary>
        /// Stopwatch time of the last write to _opacityRectangle, used to force a write at least
        /// every 0.2 seconds.
        /// </summary>
        private long   _meterLastUpdateUseTime;

        private double _fillTotalHeight;
        /// <summary>
        /// Unfilled height in whole pixels from the last update, kept to skip writes that would not
        /// change anything.
        /// </summary>
        private double _lastRoundUpHeight;

        #endregion

        public EmulatorSymbolSite()
        {
            SetScaleType(MeterDisplayType.Output);

            InitializeComponent();

            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            // Only the first instance creates and starts the timer; later instances only subscribe
            // in OnLoad.
            if (_refreshTimer == null)
            {
                _refreshTimer          = new DispatcherTimer(DispatcherPriority.Send);
                _refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs);
                _refreshTimer.IsEnabled = true;
            }
        }

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            EmulatorSymbolSite owner = (EmulatorSymbolSite)source;
            // After taking the new index, the list handler runs again so visibility and the
            // starting level match the new bar.
            owner._meterNo = owner.BarNo; // start using a new bar 
            if (owner.SingleMeterBars != null)
            {
                OnSingleMeterBarsPropertyChanged(source, e);
            }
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

        public bool ZoomMode
        {
            get
            {
                return (bool)GetValue(ZoomModeProperty);
            }

            set
            {
                SetValue(ZoomModeProperty, value);
            }
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            EmulatorSymbolSite owner = (EmulatorSymbolSite)source;
            owner._meterInfoVector.Clear();
            if (owner.SingleMeterBars == null)
            {
                owner.Visibility = Visibility.Collapsed;
                return;
            }

            // ToArray copies the entries, so the copy does not follow later changes to the bound
            // list.
            owner._meterInfoVector.AddRange(owner.SingleMeterBars.ToArray());

            // An index outside the list hides the bar. A later BarNo change runs this check
            // again.
            if (owner._meterNo < 0 || owner._meterNo >= owner._meterInfoVector.Count)
            {
                owner.Visibility = Visibility.Collapsed;
                return;
            }

            // Zero makes the 0.2 second test in UpdateMeterFill pass, so this UpdateAll writes the
            // fill even if the rounded height did not change.
            owner._meterLastUpdateUseTime = 0;
            owner._currentValueDb         = InitMeterValueDb;

            owner.UpdateAll();
            owner.Visibility = Visibility.Visible;
        }

        public List<MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get
            {
                return ((List<MeterFormatConverter.SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty));
            }

            set
            {
                SetValue(SingleMeterBarsProperty, value);
            }
        }

        private static void OnLargeScaleChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            EmulatorSymbolSite owner = (EmulatorSymbolSite)source;
            owner.SetScaleType(MeterDisplayType.Output);
            owner.UpdateAll();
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

        public bool Overload
        {
            get
            {
                return ((bool)GetValue(OverloadProperty));
            }
        }

        public bool ShowOverload
        {
            get
            {
                return ((bool)GetValue(ShowOverloadProperty));
            }

            set
            {
                SetValue(ShowOverloadProperty, value);
            }
        }

        private void SetScaleType(MeterDisplayType type)
        {
            _meterScaleType = type;

            // Scale limits go from dB to linear amplitude as 10^(dB/20); for example, -60 dB gives
            // 0.001 and 0 dB gives 1.
            _dMeterScaleMin = Math.Pow(10.0, .05 * MeterTableScale.MinScaleVal(_meterScaleType));
            _dMeterScaleMax = Math.Pow(10.0, .05 * MeterTableScale.MaxScaleVal(_meterScaleType));
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // The bounding box height is the full span the fill can cover.
            _fillTotalHeight = _boundBox.ActualHeight;
            UpdateAll();
        }

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double meterDb           = InitMeterValueDb;

            _isOverload = false;

            // When the bar is hidden or the index is invalid, meterDb stays at InitMeterValueDb,
            // so the shown level falls back toward the floor.
            if (_meterInfoVector.Count > 0 && _meterNo >= 0 && _meterNo < _meterInfoVector.Count && IsVisible)
            {
                foreach (MeterEntry meterEntry in MeterInfo.MeterEntries)
                {
                    double meterRaw = MeterSlots.GetRawMeterValue(meterEntry);

                    double localMeterDb;

                    // Zero, negative or NaN values have no logarithm, so they count as the floor
                    // value.
                    if (double.IsNaN(meterRaw) || meterRaw <= 0.0)
                    {
                        localMeterDb = InitMeterValueDb;
                    }
                    else
                    {
                        // The raw value is clamped to the linear scale limits before it becomes
                        // dB, so the result stays within the scale; a raw value of 0.5 gives about
                        // -6.02 dB.
                        localMeterDb = 20.0 * Math.Log10(RangeLimitHelper.RangeLimit(meterRaw, _dMeterScaleMin, _dMeterScaleMax));
                    }

                    // The bar shows the peak across all of its entries.
                    meterDb = Math.Max(meterDb, localMeterDb);

                    // Overload is an OR across the entries; once one entry reports it, the rest
                    // are not asked.
                    if (!_isOverload)
                    {
                        _isOverload = MeterSlots.GetMeterOverload(meterEntry);
                    }
                }
            }

            long meterCurrentUseTime = Stopwatch.GetTimestamp();
            // Seconds since the previous tick; the first tick after loading counts from the
            // timestamp taken in OnLoad.
            double meterDeltaUseTime         = (double)(meterCurrentUseTime - _lastUpdateTimestamp) / Stopwatch.Frequency;
            _lastUpdateTimestamp = meterCurrentUseTime;

            bool   meterRaised      = (meterDb >= _currentValueDb);
            double meterDeltaDb     = MeterTableScale.GetScaledDeltaDb(meterRaised, _currentValueDb, _meterScaleType);
            
            // Scaling by elapsed time makes the movement depend on real time rather than on how
            // regularly the timer fires.
            meterDeltaDb *= meterDeltaUseTime;

            // Stops the step from going past the target. Rising from -20 to -10 with a step of 15
            // is capped at 10. Falling from -10 toward -30 with a step of -5 keeps -5 and lands at
            // -15.
            if (meterRaised)
            {
                meterDeltaDb = Math.Min(meterDeltaDb, meterDb - _currentValueDb);
            }
            else
            {
                meterDeltaDb = Math.Max(meterDeltaDb, meterDb - _currentValueDb);
            }

            _currentValueDb += meterDeltaDb;

            UpdateAll();
        }

        private void UpdateMeterFill()
        {
            // The fill fraction times the full height is clamped to between 0 and one pixel less
            // than the full height.
            double currentHeight = MeterTableScale.GetMeterFill(_currentValueDb, _meterScaleType) * _fillTotalHeight;
            currentHeight = Math.Min(currentHeight, _fillTotalHeight - 1);
            currentHeight = Math.Max(currentHeight, 0);

            // Value holds the unfilled part, rounded up. With a full height of 100 and a fraction
            // of 0.374, 100 - 37.4 = 62.6, which becomes 63.
            double newRoundedUpHeight = Math.Ceiling(_fillTotalHeight - currentHeight);

            bool isChanged = false;
            if (newRoundedUpHeight != _lastRoundUpHeight)
            {
                _lastRoundUpHeight = newRoundedUpHeight;
                isChanged          = true;
            }

            // The rectangle is written when the pixel height changes, or as a refresh when 0.2
            // seconds have passed since the last write.
            if (isChanged || Stopwatch.GetTimestamp() - _meterLastUpdateUseTime > Stopwatch.Frequency * .2)
            {
                _meterLastUpdateUseTime = Stopwatch.GetTimestamp();

                _opacityRectangle.Value = _lastRoundUpHeight;
            }
        }

        private void UpdateOverload()
        {
            // Overload is raised only when ShowOverload is on and an entry reported overload, and
            // it is set only when its value differs.
            bool showOverload = ShowOverload && _isOverload;
            if (Overload != showOverload)
            {
                SetValue(OverloadProperty, showOverload);
            }
        }

        private void UpdateAll()
        {
            UpdateMeterFill();
            UpdateOverload();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (_refreshTimer != null)
            {
                _refreshTimer.Tick += s_refreshTimer_Tick;
            }

            // Every load starts from the floor level and a fresh time base for the next tick's
            // delta.
            _currentValueDb = InitMeterValueDb;
            _lastUpdateTimestamp = Stopwatch.GetTimestamp();
            UpdateAll();
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (_refreshTimer != null)
            {
                // Without this, the shared static timer would keep calling the handler and keep a
                // reference to the unloaded control.
                _refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }
    }
}
