/*
 * Draws a single-direction dB meter with ballistics, a peak-hold marker and two overload
 * indicators. A static DispatcherTimer is created by the first instance and calls the tick handler
 * of each subscribed instance. That handler reads the raw and peak values of every meter entry in
 * the selected SingleMeterBarInfo, takes the highest of each, and moves displayDbValue toward the
 * raw maximum at a rate scaled by the real time since the previous tick. UpdateDisplay then draws
 * the level mask across the upper and lower grids and places the peak marker in whichever grid it
 * falls. It also shows the 0 dB overload reported by MeterSlots and a latched indicator for levels
 * of 6 dB or more.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for OverloadableSignalMeterBar.xaml
    /// </summary>
    // ReSharper disable once UnusedMember.Global
    // ReSharper disable once RedundantExtendsListEntry
    internal partial class OverloadableSignalMeterBar : MeterBarControl
    {
        #region Fields

        /// <summary>
        /// Copy of BarNo; the default of -1 makes MeterInfo null and collapses the control.
        /// </summary>
        private int barIndex;

        /// <summary>
        /// Snapshot of SingleMeterBars, rebuilt whenever that property changes or BarNo changes
        /// while a list is set.
        /// </summary>
        readonly List<SingleMeterBarInfo> meterBars = new List<SingleMeterBarInfo>();

        private const MeterDisplayType DisplayType = MeterDisplayType.k_MeterDb;

        /// <summary>
        /// Scale limits converted from dB to linear amplitude by x = 10^(dB/20), so a scale value
        /// of -40 dB gives 0.01 and 0 dB gives 1. Raw samples are clamped to this range before
        /// being converted back to dB.
        /// </summary>
        private readonly double minRawLevel =
            Math.Pow(10, 0.05 * MeterTableScale.MinScaleVal(DisplayType));

        private readonly double maxRawLevel =
            Math.Pow(10, 0.05 * MeterTableScale.MaxScaleVal(DisplayType));

        /// <summary>
        /// Floor for both maxima on every tick and the value restored on reset; samples that are
        /// NaN or not positive map to it.
        /// </summary>
        private const double InitDisplayDbVal = -43d;

        private double displayDbValue = InitDisplayDbVal;
        /// <summary>
        /// Never below displayDbValue after a tick, so the marker sits at or above the top of the
        /// bar.
        /// </summary>
        private double peakDbValue = InitDisplayDbVal;

        private double meterFill;

        private double fillHeight;

        /// <summary>
        /// Last mask height written; UpdateBar returns early when the new rounded height matches
        /// it.
        /// </summary>
        private double barHeightAdjust;

        /// <summary>
        /// overload0dB is the OR of MeterSlots.GetMeterOverload over the entries of the latest
        /// tick, while overload6dB latches and is cleared only after the hold time.
        /// </summary>
        private bool overload0dB;
        private bool overload6dB;
        private bool peakHoldEnabled = true;

        private static DispatcherTimer s_refreshTimer;
        /// <summary>
        /// Stopwatch ticks of the previous refresh; it is 0 at first, so the first time delta is
        /// huge and the level moves straight to its target.
        /// </summary>
        private long lastTickTimestamp;
        /// <summary>
        /// Stopwatch ticks at which the raw level last reached 6 dB.
        /// </summary>
        private long overloadTimestamp;
        /// <summary>
        /// Reused struct in which only Bottom changes; it is copied into the marker's Margin
        /// whenever it is written.
        /// </summary>
        private Thickness peakMargin = new Thickness(2, 0, 2, 0);

        /// <summary>
        /// Grid heights captured on render-size change; the mask covers the upper grid first, and
        /// the peak position is measured from the bottom of the lower grid.
        /// </summary>
        private double totalHeight;
        private double lowerHeight;
        private double upperHeight;

        #endregion

        #region Constructors

        public OverloadableSignalMeterBar()
        {
            InitializeComponent();

            if (s_refreshTimer == null)
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(MeterSettings.METER_UPDATE_MS),
                    IsEnabled = true
                };
        }

        #endregion

        #region Public  MeterInfo

        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register("BarNo", typeof(int), typeof(OverloadableSignalMeterBar),
                new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>),
                typeof(OverloadableSignalMeterBar),
                new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        public static readonly DependencyProperty Overload0dBProperty =
            DependencyProperty.Register("Overload0dB", typeof(bool), typeof(OverloadableSignalMeterBar),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty Overload6dBProperty =
            DependencyProperty.Register("Overload6dB", typeof(bool), typeof(OverloadableSignalMeterBar),
            new UIPropertyMetadata(false));

        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (barIndex >= 0 && barIndex < meterBars.Count)
                    return meterBars[barIndex];
                return null;
            }
        }

        /// <summary>
        ///  Stores BarNo as the index of the displayed bar.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnBarNoPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            var meter = (OverloadableSignalMeterBar)source;

            meter.barIndex = meter.BarNo;
            // Re-running the list handler re-evaluates visibility for the new index and resets the
            // level and the overload time.
            if (meter.SingleMeterBars != null)
            {
                OnSingleMeterBarsPropertyChanged(source, e);
            }
        }

        public int BarNo
        {
            get => (int)GetValue(BarNoProperty);
            set => SetValue(BarNoProperty, value);
        }

        private static void OnSingleMeterBarsPropertyChanged(
            DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meter = (OverloadableSignalMeterBar)source;

            meter.meterBars.Clear();
            if (meter.SingleMeterBars == null)
            {
                meter.Visibility = Visibility.Collapsed;
                return;
            }

            // Copy of the bound list, so later edits to it are not seen until a different list is
            // assigned.
            meter.meterBars.AddRange(meter.SingleMeterBars.ToArray());

            // An index outside the list collapses the control; with the default BarNo of -1 this
            // holds for any list.
            if (meter.barIndex < 0 || meter.barIndex >= meter.meterBars.Count)
            {
                meter.Visibility = Visibility.Collapsed;
                return;
            }

            // Clearing overloadTimestamp measures the hold from time 0, so a latched 6 dB overload
            // clears on the next tick below 6 dB unless the hold is unlimited.
            meter.overloadTimestamp = 0;
            meter.displayDbValue = InitDisplayDbVal;

            meter.UpdateDisplay();

            meter.Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get => (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty);
            set => SetValue(SingleMeterBarsProperty, value);
        }

        #endregion

        #region Public overloads

        /// <summary>
        /// Read-only from outside; UpdateOverloads writes both values on every redraw.
        /// </summary>
        public bool Overload0dB => (bool)GetValue(Overload0dBProperty);

        public bool Overload6dB => (bool)GetValue(Overload6dBProperty);

        #endregion


        private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meter = (OverloadableSignalMeterBar)source;
            // Only Visible enables the marker; Hidden and Collapsed both stop UpdatePeakHold from
            // moving it.
            meter.peakHoldEnabled = meter.PeakHoldVisibility == Visibility.Visible;
        }

        public Visibility PeakHoldVisibility
        {
            get { return (Visibility)GetValue(PeakHoldVisibilityProperty); }
            set { SetValue(PeakHoldVisibilityProperty, value); }
        }

        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register("PeakHoldVisibility", typeof(Visibility), typeof(OverloadableSignalMeterBar),
            new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Both grid heights are read after the base call, and UpdateDisplay then redraws with
            // the new layout.
            lowerHeight = lowerGrid.ActualHeight;
            upperHeight = upperGrid.ActualHeight;
            totalHeight = lowerHeight + upperHeight;

            UpdateDisplay();
        }


        #region Called per event Logic

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double maxRawLevelDb = InitDisplayDbVal;
            double maxPeakLevelDb = InitDisplayDbVal;

            // With nothing selected or the control hidden, both maxima stay at the floor and
            // overload0dB keeps its last value.
            if (MeterInfo != null && IsVisible)
            {
                overload0dB = false;

                var meterEntries = MeterInfo.MeterEntries;

                foreach (MeterEntry curMeterEntry in meterEntries)
                {
                    double[] rawAndPeakLevel =
                        MeterSlots.GetRawAndPeakMeterValue(curMeterEntry);

                    double curRawLevelDb;
                    if (double.IsNaN(rawAndPeakLevel[0]) || rawAndPeakLevel[0] <= 0d)
                        curRawLevelDb = InitDisplayDbVal;
                    else
                    {
                        // Only the raw value is clamped; the peak value is converted without
                        // clamping.
                        double clampedDiplayValue =
                            RangeLimitHelper.RangeLimit(rawAndPeakLevel[0], minRawLevel, maxRawLevel);
                        curRawLevelDb = 20d * Math.Log10(clampedDiplayValue);
                    }

                    double curPeakLevelDb;
                    if (double.IsNaN(rawAndPeakLevel[1]) || rawAndPeakLevel[1] <= 0d)
                        curPeakLevelDb = InitDisplayDbVal;
                    else
                        curPeakLevelDb = 20d * Math.Log10(rawAndPeakLevel[1]);

                    maxRawLevelDb = Math.Max(maxRawLevelDb, curRawLevelDb);
                    maxPeakLevelDb = Math.Max(maxPeakLevelDb, curPeakLevelDb);

                    // Stops querying further entries once any one of them reports overload.
                    if (!overload0dB)
                        overload0dB =
                            MeterSlots.GetMeterOverload(curMeterEntry);
                }
            }

            long timestamp = Stopwatch.GetTimestamp();
            // Elapsed seconds since the previous tick, from Stopwatch ticks divided by
            // Stopwatch.Frequency.
            double timeDelta =
                (timestamp - lastTickTimestamp) / (double)Stopwatch.Frequency;
            lastTickTimestamp = timestamp;

            // An equal level counts as rising, so a steady level takes the rising-rate branch.
            bool forwardDirection = maxRawLevelDb >= displayDbValue;

            double delta = MeterTableScale.GetScaledDeltaDb(forwardDirection, displayDbValue, DisplayType);
            delta *= timeDelta;
            // The rate for the current level and direction is scaled by elapsed time and then
            // capped at the distance to the target, so the bar does not pass it: at -20 dB with a
            // target of -10 dB, a rate of 30 over 0.05 s moves it 1.5 dB to -18.5, while a 15 dB
            // step would stop at -10.
            if (forwardDirection)
                delta = Math.Min(delta, maxRawLevelDb - displayDbValue);
            else
                delta = Math.Max(delta, maxRawLevelDb - displayDbValue);

            displayDbValue += delta;

            // The peak is taken afresh from this tick's readings and is not carried over from the
            // previous tick.
            peakDbValue = Math.Max(maxPeakLevelDb, displayDbValue);

            const double overloadThresholdDb = 6d;
            // Because raw levels are clamped to maxRawLevel, this threshold can be reached only if
            // the scale's maximum is at least 6 dB.
            if (maxRawLevelDb >= overloadThresholdDb)
            {
                overload6dB = true;
                overloadTimestamp = timestamp;
            }
            else if (overload6dB)
            {
                // A hold duration of exactly 61 is treated as unlimited by substituting
                // int.MaxValue seconds.
                bool infExpire =
                    Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61d;
                // Elapsed Stopwatch ticks are compared with the hold duration in seconds times
                // Frequency.
                if (timestamp - overloadTimestamp > Stopwatch.Frequency *
                    (infExpire ? int.MaxValue : Singleton<MeterSettings>.Instance.OverloadHoldDuration))
                    overload6dB = false;
            }

            UpdateDisplay();
        }

        private void UpdateBar()
        {
            meterFill =
                    MeterTableScale.GetMeterFill(displayDbValue, MeterDisplayType.k_MeterDb);

            fillHeight = meterFill * totalHeight;

            // Fill is capped one unit short of totalHeight, so at least one unit of mask remains
            // whenever the grids have height.
            if (fillHeight > totalHeight - 1)
                fillHeight = totalHeight - 1;
            if (fillHeight < 0)
                fillHeight = 0;
            // Mask height measured from the top, rounded up so that it changes only in whole
            // units.
            double heightAdjust = Math.Ceiling(totalHeight - fillHeight);

            if (heightAdjust == barHeightAdjust)
                return;

            barHeightAdjust = heightAdjust;
            // The mask covers the upper grid first and spills into the lower: with upper 20, lower
            // 80 and a fill of 0.7, fillHeight is 70 and the mask is 30, so upperBar gets 20 and
            // lowerBar 10.
            if (barHeightAdjust > upperHeight)
            {
                upperBar.Value = upperHeight;
                lowerBar.Value = barHeightAdjust - upperHeight;
            }
            else
            {
                upperBar.Value = barHeightAdjust;
                lowerBar.Value = 0;
            }
        }

        private void UpdatePeakHold()
        {
            if (!peakHoldEnabled)
                return;

            // Peak position measured from the bottom of the lower grid, one unit below the fill
            // height and never negative.
            double newBottom =
                MeterTableScale.GetMeterFill(peakDbValue, DisplayType) * totalHeight - 1;
            if (newBottom < 0)
                newBottom = 0;

            // Example: with lower 80, total 100 and a peak fill of 0.9, newBottom is 89, which is
            // above 79, so the upper marker shows with a bottom margin of 9.
            if (newBottom <= lowerHeight - 1)
            {
                // Written only when the margin moves or the other marker was showing.
                if (peakMargin.Bottom != newBottom || lowerPeak.Opacity != 1)
                {
                    upperPeak.Opacity = 0;
                    lowerPeak.Opacity = 1;
                    peakMargin.Bottom = newBottom;
                    lowerPeak.Margin = peakMargin;
                }
            }
            else
            {
                if (peakMargin.Bottom != newBottom - lowerHeight || upperPeak.Opacity != 1)
                {
                    upperPeak.Opacity = 1;
                    lowerPeak.Opacity = 0;
                    peakMargin.Bottom = newBottom - lowerHeight;
                    upperPeak.Margin = peakMargin;
                }

            }
        }

        private void UpdateOverloads()
        {
            if (overload0dB)
            {
                // Indicator and border switch together, and only when the state changes.
                if (overload0dBIndicator.Visibility != Visibility.Visible)
                {
                    overload0dBIndicator.Visibility = Visibility.Visible;
                    overload0dBBorder.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // Hidden keeps the indicator's layout space, unlike Collapsed.
                if (overload0dBIndicator.Visibility != Visibility.Hidden)
                {
                    overload0dBIndicator.Visibility = Visibility.Hidden;
                    overload0dBBorder.Visibility = Visibility.Hidden;
                }
            }
            // Written on every redraw so that Overload0dB always matches the indicator's state.
            SetValue(Overload0dBProperty, overload0dB);

            if (overload6dB)
            {
                if (overload6dBIndicator.Visibility != Visibility.Visible)
                {
                    overload6dBIndicator.Visibility = Visibility.Visible;
                    overload6dBBorder.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (overload6dBIndicator.Visibility != Visibility.Hidden)
                {
                    overload6dBIndicator.Visibility = Visibility.Hidden;
                    overload6dBBorder.Visibility = Visibility.Hidden;
                }
            }
            SetValue(Overload6dBProperty, overload6dB);
        }

        private void UpdateDisplay()
        {
            // Each step reads fields that the tick or a reset has already set.
            UpdateBar();
            UpdatePeakHold();
            UpdateOverloads();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                // Both levels are reset to the floor before subscribing, so drawing starts from
                // the bottom.
                displayDbValue = InitDisplayDbVal;
                peakDbValue = InitDisplayDbVal;
                UpdateDisplay();
                if (s_refreshTimer != null)
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Runs one tick at once so the bar shows current values before the timer fires;
                // the whole time since the previous tick counts as elapsed, so after a long hidden
                // period the level moves straight to its target.
                s_refreshTimer_Tick(sender, null);
                if (s_refreshTimer != null)
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
            else if (s_refreshTimer != null)
            {
                // A hidden instance stops receiving ticks until it becomes visible again.
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }

        #endregion
    }
}
