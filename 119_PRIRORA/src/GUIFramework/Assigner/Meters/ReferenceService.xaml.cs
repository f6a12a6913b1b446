/*
 * Drives a two-half level bar from one entry of a meter-bar list: SingleMeterBars supplies the
 * list, which is copied and decides visibility, and BarNo picks the entry. The first instance
 * creates one static DispatcherTimer that serves all of them. Each bar attaches its tick handler
 * when loaded or shown and detaches it when hidden or unloaded. On each tick the handler turns the
 * entry's raw values into a decibel level, and InitMBar draws positive levels in the upper half
 * and negative ones in the lower half.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for ReferenceService.xaml
    /// </summary>
    internal partial class ReferenceService : MeterBarControl
    {
        /// <summary>
        /// Shared by every instance; each visible bar adds its own Tick handler, so one timer
        /// refreshes them all.
        /// </summary>
        private static DispatcherTimer s_refreshTimer = null;

        /// <summary>
        /// Defaults to -1, which MeterInfo treats as out of range, so no meter is read until a bar
        /// number is assigned.
        /// </summary>
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register("BarNo", typeof(int),
                typeof(ReferenceService), new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars",
            typeof(List<SingleMeterBarInfo>), typeof(ReferenceService),
            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        private const double INIT_DISPLAY_DB_VAL = 0.0;

        private int _barNo;  // connect single meter bar to this
        private List<SingleMeterBarInfo> _singleMeterBars = new List<SingleMeterBarInfo>();
        private MeterDisplayType _meterDisplayType = MeterDisplayType.NoMBar;
        private double _dbVal = INIT_DISPLAY_DB_VAL;
        /// <summary>
        /// Last values written to the two bars; InitMBar compares against them to skip writes when
        /// the rounded result has not changed.
        /// </summary>
        private double _calcBarVal, _calcEmptyVal;
        private bool _mustUpdateBarVal = false;
        /// <summary>
        /// Half of MBar's actual height, one half per direction; it stays 0 until the first
        /// render-size change, so both bars read 0 until then.
        /// </summary>
        private double _maxBarHeight;


        /// <summary>
        /// Constructor
        /// </summary>
        public ReferenceService()
        {
            InitializeComponent();

            // Only the first constructor creates and starts the timer; later instances reuse it.
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSettings.METER_UPDATE_MS);
                s_refreshTimer.IsEnabled = true;
            }
        }

        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                // Guards against the -1 default and a bar number beyond the copied list, returning
                // null so the tick handler reads nothing.
                if (_barNo >= 0 && _barNo < _singleMeterBars.Count)
                {
                    return _singleMeterBars[_barNo];
                }
                return null;
            }
        }

        //// properties ///////////////////////////

        // fed from track's single meter bar property
        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meter = (ReferenceService)source;
            meter._barNo = meter.BarNo;
        }

        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meter = (ReferenceService)source;
            meter._singleMeterBars.Clear();
            if (meter.SingleMeterBars == null)
            {
                meter.Visibility = Visibility.Collapsed;
                return;
            }
            // ToArray copies the list, so later edits to the bound list are not seen until the
            // property is assigned again.
            meter._singleMeterBars.AddRange(meter.SingleMeterBars.ToArray());
            // OnBarNoPropertyChanged only stores the number, so BarNo has to be set before this
            // list for the bar to become visible here.
            if (meter._barNo < 0 || meter._barNo >= meter._singleMeterBars.Count)
            {
                meter.Visibility = Visibility.Collapsed;
                return;
            }
            meter._dbVal = INIT_DISPLAY_DB_VAL;
            meter.InitMBar();
            meter.Visibility = Visibility.Visible;
        }

        //fed from track's meter bar property
        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            _maxBarHeight = MBar.ActualHeight/2;
            InitMBar();
        }

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double maxDbRef_ = 0.0;

            // get max meter value of track's meter entries (should only be one for a sigle meter bar)
            if (MeterInfo != null && IsVisible)
            {
                double meterVal;
                foreach (MeterEntry meter in MeterInfo.MeterEntries)
                {
                    meterVal = MeterSlots.GetRawMeterValue(meter);
                    double dbRef;
                    // Zero, negative or NaN readings have no logarithm, so they count as 0 dB,
                    // which InitMBar shows as both halves reset.
                    if (Double.IsNaN(meterVal) || meterVal <= 0)
                    {
                        dbRef = 0.0;
                    }
                    else
                    {
                        dbRef = 20.0 * Math.Log10(meterVal);
                    }

                    // Keeps the reading farthest from 0 dB in either direction; for raw values 0.1
                    // and 2.0, -20 dB beats about +6.02 dB.
                    if (Math.Abs(maxDbRef_) < Math.Abs(dbRef))
                    {
                        maxDbRef_ = dbRef;
                    }
                }
            }

            // When hidden or without an entry the level falls back to 0, which resets both halves.
            _dbVal = maxDbRef_;
            InitMBar();
        }

        private void InitMBar()
        {
            // calc positions
            double fuelF = MeterTableScale.GetMeterFill(_dbVal, _meterDisplayType);
            // Example: with _maxBarHeight 50 and a fill of 0.3, barHeight is 15; fills above 1 or
            // below 0 are clamped to 50 or 0 below.
            double barHeight = fuelF * _maxBarHeight;

            if (barHeight > _maxBarHeight)
            {
                barHeight = _maxBarHeight;
            }
            if (barHeight < 0)
            {
                barHeight = 0;
            }

            double shaftHeight = _maxBarHeight - barHeight;

            // The unfilled part is rounded up, so 50 - 15 gives 35 and 34.2 also gives 35; changes
            // smaller than one unit cause no write.
            double newBarVal = Math.Ceiling(shaftHeight);
            // Exactly 0 dB sets both halves to full height, the resting state, and always forces a
            // write.
            if (_dbVal == 0)
            {
                _calcBarVal = _maxBarHeight;
                _calcEmptyVal = _maxBarHeight;
                _mustUpdateBarVal = true;
            }
            else
            {
                bool isRise = _dbVal > 0;
                // Positive levels fill the upper half and reset the lower one; negative levels do
                // the reverse. Each branch writes only when the rounded value or the other half changes.
                if (isRise && (newBarVal != _calcBarVal || _calcEmptyVal != _maxBarHeight))
                {
                    _calcBarVal = newBarVal;
                    _calcEmptyVal = _maxBarHeight;
                    _mustUpdateBarVal = true;
                }
                else if (!isRise && (newBarVal != _calcEmptyVal || _calcBarVal != _maxBarHeight))
                {
                    _calcBarVal = _maxBarHeight;
                    _calcEmptyVal = newBarVal;
                    _mustUpdateBarVal = true;
                }
            }

            // The flag is cleared here, so it is false between calls.
            if (_mustUpdateBarVal)
            {
                _mBar.Value = _calcBarVal;
                _emptyBar.Value = _calcEmptyVal;
                _mustUpdateBarVal = false;
            }
        }

        // update when loaded
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                // Starts from 0 dB so the bar shows the reset state until the first tick.
                _dbVal = INIT_DISPLAY_DB_VAL;
                InitMBar();
                if (s_refreshTimer != null)
                {
                    // Remove any earlier handler first so this bar is attached at most once.
                    s_refreshTimer.Tick -= s_refreshTimer_Tick;
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
        }

        // stop updating when unloaded
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Detaching stops the static timer from holding and updating an unloaded bar.
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }

        // react to visibility changes
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Same reset and attach steps as OnLoad; the else branch detaches so hidden bars get
            // no ticks.
            if (IsVisible)
            {
                _dbVal = INIT_DISPLAY_DB_VAL;
                InitMBar();
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= s_refreshTimer_Tick;
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
            else
            {
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= s_refreshTimer_Tick;
                }
            }
        }
    }
}
