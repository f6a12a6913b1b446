/*
 * Drives one vertical level-meter bar that shows the loudest of several meter entries, a peak
 * marker and two overload indicators. SingleMeterBars and BarNo pick one bar's entries through
 * MeterInfo. A static DispatcherTimer, created by the first instance, calls the tick handler of
 * each instance that has attached to it. Each tick reads raw and peak values from MeterSlots,
 * converts them to dB, moves the shown level toward the reading at a rate scaled by elapsed time,
 * and updates overload state. UpdateDisplay then turns these values into mask heights, a marker
 * margin and indicator visibility, using the heights cached by OnRenderSizeChanged.
 */
namespace BrariTor
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using PRIRORA.DisplayUtils;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib.Ranges;
    using PRIRORA.UtilsLib;

    internal partial class OverloadableSignalMeterBar : UserControl
    {
        /// <summary>
        /// Every scale lookup in this control uses this one display type.
        /// </summary>
        private const MeterDisplayType DisplayType = (MeterDisplayType)3;
        /// <summary>
        /// Level used at start, after each reset, and for any entry reading that is NaN or not
        /// positive.
        /// </summary>
        private const double InitDisplayDbVal = -43d;

        /// <summary>
        /// Static, so all bars share one timer and refresh on the same ticks.
        /// </summary>
        private static DispatcherTimer s_refreshTimer;

        private int barIndex;
        private double meterFill;
        private double fillHeight;
        private double maskHeight;
        private bool overload0dB;
        private bool overload6dB;
        /// <summary>
        /// Stopwatch timestamp of the previous tick. It starts at 0, so the first elapsed time is
        /// very large, and the clamp in the tick then lets the display go straight to the reading.
        /// </summary>
        private long lastTickTimestamp;
        /// <summary>
        /// Timestamp of the latest tick whose reading was at or above 6 dB; the overload hold is
        /// measured from it.
        /// </summary>
        private long overload6dBTimestamp;
        private double totalHeight;
        private double lowerHeight;
        private double upperHeight;

        private readonly List<MeterFormatConverter.SingleMeterBarInfo> meterBars = new List<MeterFormatConverter.SingleMeterBarInfo>();
        /// <summary>
        /// Scale limits converted from dB to amplitude as 10^(dB/20); for example, -60 dB gives
        /// 0.001. Raw readings are clamped to this range before the log.
        /// </summary>
        private readonly double minLinearVal = Math.Pow(10d, 0.05 * MeterTableScale.MinScaleVal(DisplayType));
        private readonly double maxLinearVal = Math.Pow(10d, 0.05 * MeterTableScale.MaxScaleVal(DisplayType));
        private double displayDbVal = InitDisplayDbVal;
        private double peakDbVal = InitDisplayDbVal;
        private bool showPeakHold = true;
        /// <summary>
        /// Reused for both markers; only Bottom changes, and comparing it with the new position
        /// skips redundant margin writes.
        /// </summary>
        private Thickness peakHoldMargin = new Thickness(2d, 0d, 2d, 0d);

        public OverloadableSignalMeterBar()
        {
            InitializeComponent();
            // Only the first instance creates the timer, and it starts running at once. Instances
            // attach in OnLoad and OnVisibilityChanged.
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(MeterSettings.METER_UPDATE_MS),
                    IsEnabled = true
                };
            }
        }

        /// <summary>
        /// The default of -1 selects no bar, so MeterInfo is null and the control collapses once a
        /// list is set.
        /// </summary>
        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register(
            "BarNo", typeof(int), typeof(OverloadableSignalMeterBar),
            new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register(
            "SingleMeterBars", typeof(List<MeterFormatConverter.SingleMeterBarInfo>), typeof(OverloadableSignalMeterBar),
            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        public static readonly DependencyProperty Overload0dBProperty = DependencyProperty.Register(
            "Overload0dB", typeof(bool), typeof(OverloadableSignalMeterBar),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty Overload6dBProperty = DependencyProperty.Register(
            "Overload6dB", typeof(bool), typeof(OverloadableSignalMeterBar),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty PeakHoldVisibilityProperty = DependencyProperty.Register(
            "PeakHoldVisibility", typeof(Visibility), typeof(OverloadableSignalMeterBar),
            new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

        /// <summary>
        /// Null when barIndex is outside the list; the tick then treats the bar as silent at -43
        /// dB.
        /// </summary>
        private MeterFormatConverter.SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (barIndex >= 0 && barIndex < meterBars.Count)
                {
                    return meterBars[barIndex];
                }
                return null;
            }
        }

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverloadableSignalMeterBar bar = (OverloadableSignalMeterBar)source;
            // The index is cached before the list handler reruns, so visibility and the level
            // reset reflect the new index.
            bar.barIndex = bar.BarNo;
            if (bar.SingleMeterBars != null)
            {
                OnSingleMeterBarsPropertyChanged(source, e);
            }
        }

        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverloadableSignalMeterBar bar = (OverloadableSignalMeterBar)source;
            // Fills a private list from ToArray, so later adds or removes on the bound list are
            // not seen until the property is set again.
            bar.meterBars.Clear();
            if (bar.SingleMeterBars == null)
            {
                bar.Visibility = Visibility.Collapsed;
                return;
            }
            bar.meterBars.AddRange(bar.SingleMeterBars.ToArray());
            // A later BarNo change runs this check again against the current list.
            if (bar.barIndex < 0 || bar.barIndex >= bar.meterBars.Count)
            {
                bar.Visibility = Visibility.Collapsed;
                return;
            }
            // Clears the overload hold and restarts the level at -43 dB before redrawing.
            bar.overload6dBTimestamp = 0L;
            bar.displayDbVal = InitDisplayDbVal;
            bar.UpdateDisplay();
            bar.Visibility = Visibility.Visible;
        }

        public List<MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<MeterFormatConverter.SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        /// <summary>
        /// Has no public setter; UpdateOverload writes it on every redraw so bindings can follow
        /// the indicator.
        /// </summary>
        public bool Overload0dB
        {
            get { return (bool)GetValue(Overload0dBProperty); }
        }

        public bool Overload6dB
        {
            get { return (bool)GetValue(Overload6dBProperty); }
        }

        private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverloadableSignalMeterBar bar = (OverloadableSignalMeterBar)source;
            bar.showPeakHold = bar.PeakHoldVisibility == Visibility.Visible;
        }

        public Visibility PeakHoldVisibility
        {
            get { return (Visibility)GetValue(PeakHoldVisibilityProperty); }
            set { SetValue(PeakHoldVisibilityProperty, value); }
        }

        public double DbLevel
        {
            get { return displayDbVal; }
            // The next tick moves the display on from the value set here.
            set { displayDbVal = value; }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The bar is drawn across a lower and an upper grid; their heights are cached here for
            // the mask and marker maths.
            lowerHeight = lowerGrid.ActualHeight;
            upperHeight = upperGrid.ActualHeight;
            totalHeight = lowerHeight + upperHeight;
            UpdateDisplay();
        }

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double rawDb = InitDisplayDbVal;
            double peakDb = InitDisplayDbVal;
            // With no meter info or while hidden, both readings stay at -43 dB and overload0dB
            // keeps its last value.
            if (MeterInfo != null && IsVisible)
            {
                // Recomputed on each tick. The check below stops querying entries once one reports
                // overload.
                overload0dB = false;
                foreach (MeterEntry entry in MeterInfo.MeterEntries)
                {
                    double[] values = MeterSlots.GetRawAndPeakMeterValue(entry);
                    double entryRawDb;
                    if (double.IsNaN(values[0]) || values[0] <= 0d)
                    {
                        entryRawDb = InitDisplayDbVal;
                    }
                    else
                    {
                        // Only the raw value is clamped before 20·log10; for example, 0.5 gives
                        // about -6.02 dB. The peak value below is not clamped.
                        entryRawDb = 20d * Math.Log10(RangeLimitHelper.RangeLimit<double>(values[0], minLinearVal, maxLinearVal));
                    }
                    double entryPeakDb;
                    if (double.IsNaN(values[1]) || values[1] <= 0d)
                    {
                        entryPeakDb = InitDisplayDbVal;
                    }
                    else
                    {
                        entryPeakDb = 20d * Math.Log10(values[1]);
                    }
                    // The loudest entry drives both the bar and the peak.
                    rawDb = Math.Max(rawDb, entryRawDb);
                    peakDb = Math.Max(peakDb, entryPeakDb);
                    if (!overload0dB)
                    {
                        overload0dB = MeterSlots.GetMeterOverload(entry);
                    }
                }
            }

            long now = Stopwatch.GetTimestamp();
            double elapsedSeconds = (double)(now - lastTickTimestamp) / Stopwatch.Frequency;
            lastTickTimestamp = now;

            // An equal reading counts as rising.
            bool rising = rawDb >= displayDbVal;
            double deltaDb = MeterTableScale.GetScaledDeltaDb(rising, displayDbVal, DisplayType, null, null);
            // The scaled step is multiplied by the seconds since the last tick, so movement speed
            // does not depend on tick spacing.
            deltaDb *= elapsedSeconds;
            if (rising)
            {
                // The step never passes the reading: with the display at -20 and the reading at
                // -10, a step of 1.5 gives -18.5, while a step of 15 is cut to 10 and lands on
                // -10.
                deltaDb = Math.Min(deltaDb, rawDb - displayDbVal);
            }
            else
            {
                deltaDb = Math.Max(deltaDb, rawDb - displayDbVal);
            }
            displayDbVal += deltaDb;
            // The marker never sits below the top of the bar.
            peakDbVal = Math.Max(peakDb, displayDbVal);

            // Each tick at or above 6 dB refreshes the hold timestamp.
            if (rawDb >= 6d)
            {
                overload6dB = true;
                overload6dBTimestamp = now;
            }
            else if (overload6dB)
            {
                // A setting of exactly 61 makes the limit int.MaxValue seconds. Otherwise, with a
                // setting of 3 and a frequency of 10,000,000, the indicator clears 30,000,000
                // ticks after the last reading at or above 6 dB.
                bool holdForever = Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61d;
                if (now - overload6dBTimestamp > Stopwatch.Frequency * (holdForever ? int.MaxValue : Singleton<MeterSettings>.Instance.OverloadHoldDuration))
                {
                    overload6dB = false;
                }
            }
            UpdateDisplay();
        }

        private void UpdateBar()
        {
            meterFill = MeterTableScale.GetMeterFill(displayDbVal, DisplayType);
            // Fill is capped at totalHeight - 1. With zero heights before layout, the cap gives
            // -1, which the next check raises to 0.
            fillHeight = meterFill * totalHeight;
            if (fillHeight > totalHeight - 1d)
            {
                fillHeight = totalHeight - 1d;
            }
            if (fillHeight < 0d)
            {
                fillHeight = 0d;
            }
            // The mask hides the unfilled part from the top; rounding up keeps whole pixels.
            double newMaskHeight = Math.Ceiling(totalHeight - fillHeight);
            if (newMaskHeight != maskHeight)
            {
                maskHeight = newMaskHeight;
                // The upper grid is masked first and the remainder goes to the lower one. For
                // example, with a total of 200, an upper height of 40 and a fill of 0.3, the mask
                // is 140, so the upper mask is 40 and the lower one is 100.
                if (maskHeight > upperHeight)
                {
                    upperMask.Value = upperHeight;
                    lowerMask.Value = maskHeight - upperHeight;
                    return;
                }
                upperMask.Value = maskHeight;
                lowerMask.Value = 0d;
            }
        }

        private void UpdatePeakHold()
        {
            // When peak hold is off, the marker keeps whatever state it was last drawn in.
            if (showPeakHold)
            {
                // Position in pixels above the bar's bottom, one pixel lower than the fill height.
                double peakPosition = MeterTableScale.GetMeterFill(peakDbVal, DisplayType) * totalHeight - 1d;
                if (peakPosition < 0d)
                {
                    peakPosition = 0d;
                }
                // Only one marker shows at a time, chosen by opacity. The lower marker is offset
                // from the lower grid's bottom, and the upper marker by the amount above
                // lowerHeight.
                if (peakPosition <= lowerHeight - 1d)
                {
                    if (peakHoldMargin.Bottom != peakPosition)
                    {
                        upperPeakHold.Opacity = 0d;
                        lowerPeakHold.Opacity = 1d;
                        peakHoldMargin.Bottom = peakPosition;
                        lowerPeakHold.Margin = peakHoldMargin;
                    }
                }
                else if (peakHoldMargin.Bottom != peakPosition - lowerHeight)
                {
                    upperPeakHold.Opacity = 1d;
                    lowerPeakHold.Opacity = 0d;
                    peakHoldMargin.Bottom = peakPosition - lowerHeight;
                    upperPeakHold.Margin = peakHoldMargin;
                }
            }
        }

        private void UpdateOverload()
        {
            // Hidden rather than Collapsed, so showing an indicator does not change the layout.
            if (overload0dB)
            {
                if (overload0dBRect.Visibility != Visibility.Visible)
                {
                    overload0dBRect.Visibility = Visibility.Visible;
                    overload0dBBorder.Visibility = Visibility.Visible;
                }
            }
            else if (overload0dBRect.Visibility != Visibility.Hidden)
            {
                overload0dBRect.Visibility = Visibility.Hidden;
                overload0dBBorder.Visibility = Visibility.Hidden;
            }
            // Written on every redraw, even when unchanged.
            SetValue(Overload0dBProperty, overload0dB);

            if (overload6dB)
            {
                if (overload6dBRect.Visibility != Visibility.Visible)
                {
                    overload6dBRect.Visibility = Visibility.Visible;
                    overload6dBBorder.Visibility = Visibility.Visible;
                }
            }
            else if (overload6dBRect.Visibility != Visibility.Hidden)
            {
                overload6dBRect.Visibility = Visibility.Hidden;
                overload6dBBorder.Visibility = Visibility.Hidden;
            }
            SetValue(Overload6dBProperty, overload6dB);
        }

        private void UpdateDisplay()
        {
            UpdateBar();
            UpdatePeakHold();
            UpdateOverload();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                // Both levels restart at -43 dB before the control attaches to the shared timer.
                displayDbVal = InitDisplayDbVal;
                peakDbVal = InitDisplayDbVal;
                UpdateDisplay();
                if (s_refreshTimer != null)
                {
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
                // Runs one tick at once, so the bar does not show a stale level until the next
                // timer tick.
                s_refreshTimer_Tick(sender, null);
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
            else if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }
    }
}
