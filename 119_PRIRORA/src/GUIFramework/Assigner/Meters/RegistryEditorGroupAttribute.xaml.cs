/*
 * Drives a level bar with a moving level mask, a peak-hold marker and two overload indicators,
 * laid out across an upper grid and a lower grid. All instances share one static DispatcherTimer,
 * and each instance attaches its Tick handler when it is loaded or shown and detaches it when it
 * is unloaded or hidden. Each tick takes the loudest raw and peak readings of the selected bar's
 * entries. It moves the displayed dB value toward the raw reading at a rate from MeterTableScale
 * scaled by the elapsed time, and it updates the overload flags. UpdateMeter then redraws the
 * mask, the marker and the indicators from these fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.WpfCustomControls;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    ///     OverloadableSignalMeterBar.xaml의 상호 작용 논리
    /// </summary>
    internal partial class OverloadableSignalMeterBar
    {
        #region Constructor and Variables

        /// <summary>
        /// Copy of BarNo that only its change callback writes; it starts at 0, not at the property
        /// default of -1.
        /// </summary>
        private int barNo = 0;
        private const MeterDisplayType DisplayType = MeterDisplayType.DIGITAL_PEAK_METER;
        /// <summary>
        /// Floor of the display: used as the initial reading, for missing or non-positive values,
        /// and as the start of each search for the loudest entry, so the shown reading never drops
        /// below it.
        /// </summary>
        private const double InitDisplayDbVal = -43;

        private readonly List<PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo> meterBarList =
            new List<PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo>();

        /// <summary>
        /// Linear amplitudes of the two scale ends, from 10^(dB/20), so that clamped raw readings
        /// convert back to dB values on the scale; a scale end of −60 dB, for example, gives 0.001.
        /// </summary>
        private readonly double minLinearVal = Math.Pow(10.0,
            0.05 * MeterTableScale.MinScaleVal(MeterDisplayType.DIGITAL_PEAK_METER));

        private readonly double maxLinearVal = Math.Pow(10.0,
            0.05 * MeterTableScale.MaxScaleVal(MeterDisplayType.DIGITAL_PEAK_METER));

        private double displayDbVal = InitDisplayDbVal;
        /// <summary>
        /// Larger of the loudest peak reading and the current display value, recomputed every tick
        /// rather than held.
        /// </summary>
        private double peakHoldDbVal = InitDisplayDbVal;
        private double meterFill;
        private double fillHeight;
        private double maskHeight;
        /// <summary>
        /// True if any entry reported overload on the last tick that had bar info while visible;
        /// otherwise it keeps its previous value.
        /// </summary>
        private bool overload0dB;
        /// <summary>
        /// Latched when the loudest raw reading reaches +6 dB, and cleared only after the hold time
        /// has passed since the last such reading.
        /// </summary>
        private bool overload6dB;
        private bool peakHoldVisible = true;
        private static DispatcherTimer s_refreshTimer;
        /// <summary>
        /// Stopwatch timestamp of the previous tick; it starts at 0, so the first tick sees a very
        /// large elapsed time.
        /// </summary>
        private long lastTimestamp;
        private long overloadTimestamp;
        private double totalHeight;
        private double lowerHeight;
        private double upperHeight;
        /// <summary>
        /// Thickness is a struct, so this one value is edited and then assigned to whichever marker
        /// is active; its Bottom also records the last offset written, for change detection.
        /// </summary>
        private Thickness peakHoldMargin = new Thickness(2, 0, 2, 0);

        public OverloadableSignalMeterBar()
        {
            this.InitializeComponent();
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(
                    DispatcherPriority.Send) {Interval = TimeSpan.FromMilliseconds(MeterSettings.METER_UPDATE_MS), IsEnabled = true};
            }
        }

        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register("BarNo", typeof(int), typeof(OverloadableSignalMeterBar),
                new UIPropertyMetadata(-1, new PropertyChangedCallback(OnBarNoPropertyChanged)));

        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars",
                typeof(List<PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo>), typeof(OverloadableSignalMeterBar),
                new PropertyMetadata(new PropertyChangedCallback(OnSingleMeterBarsPropertyChanged)));

        /// <summary>
        /// The overload flags are published through these properties by UpdateOverloadIndicators;
        /// their CLR wrappers have no setters.
        /// </summary>
        public static readonly DependencyProperty Overload0dBProperty =
            DependencyProperty.Register("Overload0dB", typeof(bool), typeof(OverloadableSignalMeterBar),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty Overload6dBProperty =
            DependencyProperty.Register("Overload6dB", typeof(bool), typeof(OverloadableSignalMeterBar),
                new UIPropertyMetadata(false));

        /// <summary>
        /// The callback only copies the value into peakHoldVisible; while it is not Visible,
        /// UpdatePeakHold leaves the markers where they are.
        /// </summary>
        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register("PeakHoldVisibility", typeof(Visibility), typeof(OverloadableSignalMeterBar),
                new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

        private PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (this.barNo >= 0 && this.barNo < this.meterBarList.Count)
                {
                    return this.meterBarList[this.barNo];
                }
                else
                {
                    return null;
                }
            }
        }

        private static void OnBarNoPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            OverloadableSignalMeterBar control = (OverloadableSignalMeterBar) source;
            control.barNo = control.BarNo;
        }

        public int BarNo
        {
            set
            {
                this.SetValue(BarNoProperty, value);
            }
            get
            {
                return (int) (this.GetValue(BarNoProperty));
            }
        }

        /// <summary>
        /// A new list clears the 6 dB latch and resets the reading to the floor before the control
        /// is shown; peakHoldDbVal and the 0 dB flag are left unchanged.
        /// </summary>
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            OverloadableSignalMeterBar controlView = (OverloadableSignalMeterBar) source;
            controlView.meterBarList.Clear();
            if (controlView.SingleMeterBars == null)
            {
                controlView.Visibility = Visibility.Hidden;
            }
            else
            {
                controlView.meterBarList.AddRange(controlView.SingleMeterBars.ToArray());
                if (controlView.barNo < 0 ||
                    controlView.barNo >= controlView.meterBarList.Count)
                {
                    controlView.Visibility = Visibility.Hidden;
                    return;
                }
                controlView.overload6dB = false;
                controlView.overloadTimestamp = 0;
                controlView.displayDbVal = InitDisplayDbVal;
                controlView.UpdateMeter();
                controlView.Visibility = Visibility.Visible;
            }
        }

        public List<PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            set
            {
                this.SetValue(SingleMeterBarsProperty, value);
            }
            get
            {
                return (List<PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo>) this.GetValue(
                    SingleMeterBarsProperty);
            }
        }

        public bool Overload0dB
        {
            get
            {
                return (bool) this.GetValue(Overload0dBProperty);
            }
        }

        public bool Overload6dB
        {
            get
            {
                return (bool) GetValue(Overload6dBProperty);
            }
        }

        private static void OnPeakHoldVisibilityChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            OverloadableSignalMeterBar control = (OverloadableSignalMeterBar) source;
            control.peakHoldVisible = control.PeakHoldVisibility == Visibility.Visible;
        }

        public Visibility PeakHoldVisibility
        {
            set
            {
                this.SetValue(PeakHoldVisibilityProperty, value);
            }
            get
            {
                return (Visibility) this.GetValue(PeakHoldVisibilityProperty);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Both grid heights are cached, and the level mask and peak marker are laid out over their
        /// sum, with the upper grid covered by the mask first.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            this.lowerHeight = this.lowerGrid.ActualHeight;
            this.upperHeight = this.upperGrid.ActualHeight;
            this.totalHeight = this.lowerHeight + this.upperHeight;
            this.UpdateMeter();
        }

        /// <summary>
        /// Readings that are NaN or not positive count as the floor. With no bar info, or while
        /// hidden, both maxima stay at the floor, so the display falls toward −43 dB at the
        /// ballistic rate.
        /// </summary>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double maxDbVal = InitDisplayDbVal;
            double maxPeakDbVal = InitDisplayDbVal;

            if (this.MeterInfo != null && this.IsVisible == true)
            {
                // Cleared only on ticks that read entries, so the flag reflects the entries of the
                // current tick.
                this.overload0dB = false;

                foreach (PRIRORA.NetworkTypes.MeterEntry meterEntry in this.MeterInfo.MeterEntries)
                {
                    double[] rawAndPeak = PRIRORA.MeterSlotsLib.MeterSlots.GetRawAndPeakMeterValue(meterEntry);
                    double dBVal;
                    double peakdBVal;

                    if (Double.IsNaN(rawAndPeak[0]) || rawAndPeak[0] <= 0.0)
                    {
                        dBVal = InitDisplayDbVal;
                    }
                    else
                    {
                        // Only the raw value is clamped to the scale range; the peak value below
                        // is converted without clamping.
                        dBVal = 20 * Math.Log10(RangeLimitHelper.RangeLimit(rawAndPeak[0], minLinearVal, maxLinearVal));
                    }

                    if (Double.IsNaN(rawAndPeak[1]) || rawAndPeak[1] <= 0.0)
                    {
                        peakdBVal = InitDisplayDbVal;
                    }
                    else
                    {
                        peakdBVal = 20 * Math.Log10(rawAndPeak[1]);
                    }
                    maxDbVal = Math.Max(maxDbVal, dBVal);
                    maxPeakDbVal = Math.Max(maxPeakDbVal, peakdBVal);

                    // Once one entry reports overload, the remaining entries are not queried.
                    if (this.overload0dB == false)
                    {
                        this.overload0dB = MeterSlots.GetMeterOverload(meterEntry);
                    }
                }
            }


            long now = Stopwatch.GetTimestamp();
            double deltaSeconds = (now - this.lastTimestamp) / (double) Stopwatch.Frequency;
            this.lastTimestamp = now;

            // GetScaledDeltaDb gives a rate that depends on direction and on the current reading;
            // multiplying it by the elapsed seconds gives this tick's step.
            bool rising = maxDbVal >= this.displayDbVal;
            double scaledDeltaDb = MeterTableScale.GetScaledDeltaDb(
                rising, displayDbVal, MeterDisplayType.DIGITAL_PEAK_METER);
            scaledDeltaDb *= deltaSeconds;
            // The step is capped at the remaining gap, so a long interval, such as the first tick
            // or the direct call from OnVisibilityChanged, lands on the target instead of passing
            // it. For example, a display of −20, a target of −10 and a step of 15 give a step of
            // 10.
            if (rising == true)
            {
                scaledDeltaDb = Math.Min(scaledDeltaDb,
                    maxDbVal - this.displayDbVal);
            }
            else
            {
                scaledDeltaDb = Math.Max(scaledDeltaDb,
                    maxDbVal - this.displayDbVal);
            }
            this.displayDbVal += scaledDeltaDb;

            this.peakHoldDbVal = Math.Max(maxPeakDbVal, this.displayDbVal);

            if (maxDbVal >= 6.0)
            {
                this.overload6dB = true;
                this.overloadTimestamp = now;
            }
            else
            {
                if (this.overload6dB == true)
                {
                    // A hold setting of exactly 61.0 uses int.MaxValue seconds as the limit; any
                    // other value clears the flag once that many seconds' worth of timestamp ticks
                    // have passed.
                    bool holdDurationInfinite = (Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61.0);
                    if (now - this.overloadTimestamp >
                        Stopwatch.Frequency *
                        (holdDurationInfinite ? int.MaxValue : Singleton<MeterSettings>.Instance.OverloadHoldDuration))
                    {
                        this.overload6dB = false;
                    }
                }
            }

            this.UpdateMeter();
        }

        /// <summary>
        /// The fill is clamped to 0..totalHeight−1, so at least 1 unit always stays masked. The
        /// mask covers the upper grid first and spills into the lower grid. For example, with upper
        /// 20 and lower 80, a fill of 0.3 gives a mask of 70, split into 20 upper and 50 lower; a
        /// fill of 0.9 gives a mask of 10, split into 10 upper and 0 lower.
        /// </summary>
        private void UpdateLevelMask()
        {
            this.meterFill = MeterTableScale.GetMeterFill(this.displayDbVal, DisplayType);
            this.fillHeight = this.meterFill * this.totalHeight;
            if (fillHeight > this.totalHeight - 1.0)
            {
                this.fillHeight = this.totalHeight - 1.0;
            }
            if (fillHeight < 0.0)
            {
                this.fillHeight = 0;
            }

            double newMaskHeight = Math.Ceiling(this.totalHeight - this.fillHeight);

            // maskHeight starts at 0, and the mask elements are written only when the rounded
            // height changes.
            if (newMaskHeight != this.maskHeight)
            {
                this.maskHeight = newMaskHeight;
                if (this.maskHeight > this.upperHeight)
                {
                    this.upperMask.Value = this.upperHeight;
                    this.lowerMask.Value =
                        this.maskHeight - this.upperHeight;
                }
                else
                {
                    this.upperMask.Value = this.maskHeight;
                    this.lowerMask.Value = 0.0;
                }
            }
        }

        /// <summary>
        /// The marker sits 1 unit below the fill height of peakHoldDbVal, floored at 0. Heights up
        /// to lowerHeight−1 use the lower marker, and higher ones use the upper marker, offset
        /// above the lower grid. For example, with lower 80 and total 100, a fill of 0.5 gives the
        /// lower marker at 49, and a fill of 0.9 gives the upper marker at 9.
        /// </summary>
        private void UpdatePeakHold()
        {
            if (this.peakHoldVisible == true)
            {
                double peakHoldHeight =
                MeterTableScale.GetMeterFill(this.peakHoldDbVal, DisplayType) * this.totalHeight - 1.0;

                if (peakHoldHeight < 0.0)
                {
                    peakHoldHeight = 0;
                }

                if (peakHoldHeight <= this.lowerHeight - 1.0)
                {
                    // Both markers share peakHoldMargin, so this test compares against whichever
                    // offset was written last.
                    if (this.peakHoldMargin.Bottom != peakHoldHeight)
                    {
                        this.upperPeakHold.Opacity = 0.0;
                        this.lowerPeakHold.Opacity = 1.0;
                        this.peakHoldMargin.Bottom = peakHoldHeight;
                        this.lowerPeakHold.Margin = this.peakHoldMargin;
                    }
                }
                else
                {
                    if (this.peakHoldMargin.Bottom != peakHoldHeight - this.lowerHeight)
                    {
                        this.upperPeakHold.Opacity = 1.0;
                        this.lowerPeakHold.Opacity = 0.0;
                        this.peakHoldMargin.Bottom = peakHoldHeight - this.lowerHeight;
                        this.upperPeakHold.Margin = this.peakHoldMargin;
                    }
                }
            }
        }

        /// <summary>
        /// Element visibility is written only when it differs, while both dependency properties are
        /// set on every call so bindings follow the flags.
        /// </summary>
        private void UpdateOverloadIndicators()
        {
            if (this.overload0dB)
            {
                if (this.overload0dBIndicator.Visibility != Visibility.Visible)
                {
                    this.overload0dBIndicator.Visibility = Visibility.Visible;
                    this.overload0dBBorder.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (this.overload0dBIndicator.Visibility != Visibility.Hidden)
                {
                    this.overload0dBIndicator.Visibility = Visibility.Hidden;
                    this.overload0dBBorder.Visibility = Visibility.Hidden;
                }
            }
            this.SetValue(Overload0dBProperty, this.overload0dB);

            if (this.overload6dB)
            {
                if (this.overload6dBIndicator.Visibility != Visibility.Visible)
                {
                    this.overload6dBIndicator.Visibility = Visibility.Visible;
                    this.overload6dBBorder.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (this.overload6dBIndicator.Visibility != Visibility.Hidden)
                {
                    this.overload6dBIndicator.Visibility = Visibility.Hidden;
                    this.overload6dBBorder.Visibility = Visibility.Hidden;
                }
            }
            this.SetValue(Overload6dBProperty, this.overload6dB);
        }

        /// <summary>
        /// Called after every tick, layout change, list change and load.
        /// </summary>
        private void UpdateMeter()
        {
            this.UpdateLevelMask();
            this.UpdatePeakHold();
            this.UpdateOverloadIndicators();
        }

        /// <summary>
        /// Loading while visible resets the display and the peak to the floor before attaching to
        /// the shared timer.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible == true)
            {
                this.displayDbVal = InitDisplayDbVal;
                this.peakHoldDbVal = InitDisplayDbVal;
                this.UpdateMeter();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += this.s_refreshTimer_Tick;
                }
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= this.s_refreshTimer_Tick;
            }
        }

        /// <summary>
        /// On becoming visible, one tick runs at once, so the bar reflects current readings before
        /// the timer next fires.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible == true)
            {
                this.s_refreshTimer_Tick(sender, null);

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += this.s_refreshTimer_Tick;
                }
            }
            else
            {
                // If hidden, remove the binding to the timer
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= this.s_refreshTimer_Tick;
                }
            }
        }

        #endregion
    }
}
