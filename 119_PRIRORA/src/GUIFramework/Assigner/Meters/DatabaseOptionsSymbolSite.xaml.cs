/*
 * A single static dispatcher timer, created by the first instance built, drives every loaded and
 * visible bar of this class. On each tick the control reads the raw and peak values of every meter
 * entry in its selected bar, converts them to dB and keeps the maximum of each. The displayed
 * level then moves toward that maximum at a rate scaled by the elapsed time, and the
 * over-threshold flag is held for a configured time after the level reaches 6 dB. Update turns
 * these values into mask heights, a peak line margin and LED visibilities. SingleMeterBars and
 * BarNo together select which entries are read, and load, unload and visibility changes attach or
 * detach the tick handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics; // for Stopwatch
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for the signal meter bar with peak hold and overload indicators
    /// </summary>
    internal partial class DatabaseOptionsSymbolSite : MeterBarControl
    {
        private const MeterDisplayType DisplayType = MeterDisplayType.MeterMain;
        /// <summary>
        /// Used as the floor for NaN or non-positive readings and as the reset value for both the
        /// displayed and the peak-hold level.
        /// </summary>
        private const double INIT_DISPLAY_DB_VAL = -43.0;

        /// <summary>
        /// Converts the scale's minimum dB to a linear amplitude as 10^(dB/20); a scale minimum of
        /// -60 dB gives 0.001. Raw readings are clamped between this and the overload factor before
        /// the log is taken.
        /// </summary>
        private readonly double m_initialScaling = Math.Pow(10.0, MeterTableScale.MinScaleVal(DisplayType) / 20.0);
        private readonly double m_overloadScaling = Math.Pow(10.0, MeterTableScale.MaxScaleVal(DisplayType) / 20.0);

        /// <summary>
        /// This is a fill fraction from GetMeterFill, not yet multiplied by the bar height.
        /// </summary>
        private double m_signalAmpPixels; // displayed level mapped on the screen, i.e. indicates the upper end of LEDs
        private double m_signalAmpPixelsAdjusted;

        private double m_displayedDb = INIT_DISPLAY_DB_VAL;
        private double m_outputDbValue = INIT_DISPLAY_DB_VAL; // peak hold level
        private bool m_needToDisplayPeaks = true;
        private Thickness m_peakMargin = new Thickness(2.0, 0.0, 2.0, 0.0);

        /// <summary>
        /// The timer is static, so only the first constructed instance creates it; the constructor
        /// does not subscribe, which is left to OnLoad and OnVisibilityChanged.
        /// </summary>
        public DatabaseOptionsSymbolSite()
        {
            InitializeComponent();
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs),
                    IsEnabled = true
                };
            }
        }

        /// <summary>
        /// This is the dependency property for the BarNo
        /// </summary>
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register("BarNo", typeof(int), typeof(DatabaseOptionsSymbolSite),
                new UIPropertyMetadata(-1, OnBarNoPropertyChanged));


        private int m_barNo;

        /// <summary>
        /// This only caches the index; showing, collapsing and resetting the bar happen when
        /// SingleMeterBars changes.
        /// </summary>
        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var s = (DatabaseOptionsSymbolSite)source;
            s.m_barNo = s.BarNo;
        }

        /// <summary>
        /// This is the Bar number of the bar control. Should be a zero based integer 
        /// </summary>
        public int BarNo
        {
            get => (int)GetValue(BarNoProperty);
            set => SetValue(BarNoProperty, value);
        }

        /// <summary>
        /// This is the dependency property for the SingleMeterBars
        /// Pass a list of single meter bar objects
        /// </summary>
        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars", typeof(List<MeterFormatConverter.SingleMeterBarInfo>),
                typeof(DatabaseOptionsSymbolSite), new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        private readonly List<MeterFormatConverter.SingleMeterBarInfo> m_singleMeterBars = new List<MeterFormatConverter.SingleMeterBarInfo>();
        private static DispatcherTimer s_refreshTimer;

        /// <summary>
        /// Stopwatch timestamp of the previous tick. It starts at 0, so the first tick's dt is very
        /// large and the clamp in the tick handler makes the level jump straight to its target.
        /// </summary>
        private long timer;
        private long m_lastOverThresholdTime;  // timestamp of last 'dB >= 6' occurrence (over threshold)

        /// <summary>
        /// Last covered height written to the masks, kept so unchanged heights are not written
        /// again.
        /// </summary>
        private double m_coveredHeight;
        private double m_totalHeight;
        private double m_lowerHeight;
        private double m_upperHeight;


        private bool m_isAnyChannelOverloaded;  // if any channel reports overload - overload flag comes in
        private bool m_isAnyChannelOverThreshold;   // if any channel has >=6dB signal - overThreshold flag comes in

        /// <summary>
        /// Each tick runs in three stages: gather the levels, advance the displayed and held
        /// values, then redraw.
        /// </summary>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double dbFs = INIT_DISPLAY_DB_VAL; // max level among all channels
            double peakValueDb = INIT_DISPLAY_DB_VAL;

            // With no valid bar or while hidden, dbFs stays at -43 dB, so the bar decays toward
            // the floor. The overload flag is not cleared in that case and keeps its last value.
            if (MeterInfo != null && IsVisible)
            {
                m_isAnyChannelOverloaded = false;
                // determine max dbFS value among all channels enabled
                foreach (MeterEntry me in MeterInfo.MeterEntries)
                {
                    double[] ar = MeterSlots.GetRawAndPeakMeterValue(me);
                    // Clamping keeps v within the scale's minimum and maximum dB. The peak value
                    // below is not clamped, so peak hold can go past the scale maximum.
                    double v = double.IsNaN(ar[0]) || ar[0] <= 0.0
                                   ? INIT_DISPLAY_DB_VAL
                                   : 20.0 * Math.Log10(RangeLimitHelper.RangeLimit(ar[0], m_initialScaling, m_overloadScaling));
                    double pd = double.IsNaN(ar[1]) || ar[1] <= 0.0
                                    ? INIT_DISPLAY_DB_VAL
                                    : 20.0 * Math.Log10(ar[1]);
                    dbFs = Math.Max(dbFs, v);
                    peakValueDb = Math.Max(peakValueDb, pd);
                    // Once one entry reports overload, the remaining entries are no longer queried
                    // for it.
                    if (m_isAnyChannelOverloaded == false)
                        m_isAnyChannelOverloaded = MeterSlots.GetMeterOverload(me);
                }
            }


            // elapsed time since the previous tick
            long t = Stopwatch.GetTimestamp();
            // Timestamp ticks are divided by Stopwatch.Frequency to give seconds.
            double dt = (double)(t - timer) / Stopwatch.Frequency;
            timer = t;

            bool isRising = dbFs >= m_displayedDb;
            // The rate from GetScaledDeltaDb is multiplied by dt. For example, a rate of 30 dB/s
            // with dt = 0.1 s gives a 3 dB step, so a displayed -20 dB heading for -10 dB becomes
            // -17 dB.
            double delta = MeterTableScale.GetScaledDeltaDb(isRising, m_displayedDb, DisplayType);
            delta *= dt;
            // The step is clamped so the displayed level never passes dbFs in either direction; a
            // large step simply lands on dbFs.
            if (isRising)
                delta = Math.Min(delta, dbFs - m_displayedDb);
            else
                delta = Math.Max(delta, dbFs - m_displayedDb);

            m_displayedDb += delta;
            // The held value is never below the displayed level, even when the entries report
            // lower peaks.
            m_outputDbValue = Math.Max(peakValueDb, m_displayedDb);

            // Every tick at or above 6 dB restarts the hold time.
            if (dbFs >= 6.0)
            {
                m_isAnyChannelOverThreshold = true;
                m_lastOverThresholdTime = t;
            }
            else if (m_isAnyChannelOverThreshold)
            {
                bool isEndlessHold = Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61.0; // 61 selects an endless hold
                // The hold time is in seconds and is converted to timestamp ticks. With a hold of
                // 3, the flag clears 3 × Frequency ticks after the last over-threshold tick; the
                // endless setting uses int.MaxValue seconds instead.
                if (t - m_lastOverThresholdTime > Stopwatch.Frequency * (isEndlessHold ? int.MaxValue : Singleton<MeterSettings>.Instance.OverloadHoldDuration))
                    m_isAnyChannelOverThreshold = false;
            }

            Update();
        }

        /// <summary>
        /// Null when BarNo is outside the copied list, including its default of -1.
        /// </summary>
        private MeterFormatConverter.SingleMeterBarInfo MeterInfo =>
            m_barNo < 0 || m_barNo >= m_singleMeterBars.Count ? null : m_singleMeterBars[m_barNo];

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            var s = (DatabaseOptionsSymbolSite)source;
            // The old copy is cleared first, so an early return leaves an empty list and MeterInfo
            // becomes null.
            s.m_singleMeterBars.Clear();
            if (s.SingleMeterBars == null)
            {
                // if no bars, bars not visible either.
                s.Visibility = Visibility.Collapsed;
                return;
            }

            // ToArray copies the items present at this moment into the control's own list, which
            // is what MeterInfo indexes.
            s.m_singleMeterBars.AddRange(s.SingleMeterBars.ToArray());
            if (s.m_barNo < 0 || s.m_barNo >= s.m_singleMeterBars.Count)
            {
                // if invalid bar no, bars not visible either.
                s.Visibility = Visibility.Collapsed;
                return;
            }

            // Resetting the hold timestamp and the displayed level makes the new bar start from
            // the floor.
            s.m_lastOverThresholdTime = 0;
            s.m_displayedDb = INIT_DISPLAY_DB_VAL;
            s.Update();
            s.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The meter bars this control can show; BarNo selects one of them
        /// </summary>
        public List<MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get => (List<MeterFormatConverter.SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty);
            set => SetValue(SingleMeterBarsProperty, value);
        }

        // Overload0dBProperty
        public static readonly DependencyProperty Overload0dBProperty =
            DependencyProperty.Register("Overload0dB", typeof(bool), typeof(DatabaseOptionsSymbolSite),
                new UIPropertyMetadata(false));


        /// <summary>
        /// Read-only wrapper; the value is written by UpdateOverloadIndicators on every redraw.
        /// </summary>
        public bool Overload0dB => (bool) GetValue(Overload0dBProperty);

        // Overload6dBProperty
        public static readonly DependencyProperty Overload6dBProperty =
            DependencyProperty.Register("Overload6dB", typeof(bool), typeof(DatabaseOptionsSymbolSite),
                new UIPropertyMetadata(false));

        public bool Overload6dB => (bool)GetValue(Overload6dBProperty);

        /// <summary>
        /// Dependency property for the visibility of the peak hold line
        /// </summary>
        public static readonly DependencyProperty PeakHoldVisibilityProperty = DependencyProperty.Register("PeakHoldVisibility", typeof(Visibility), typeof(DatabaseOptionsSymbolSite), new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));
        
        /// <summary>
        /// Turns the peak hold line updates on or off
        /// </summary>
        /// <param name="source">The control whose property changed</param>
        /// <param name="e">The arguments of the property change</param>
        private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var s = (DatabaseOptionsSymbolSite)source;
            // While peaks are turned off, UpdatePeakHold returns early and the line keeps its last
            // position.
            s.m_needToDisplayPeaks = s.PeakHoldVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Visibility of the peak hold line
        /// </summary>
        public Visibility PeakHoldVisibility
        {
            get => (Visibility) GetValue(PeakHoldVisibilityProperty);
            set => SetValue(PeakHoldVisibilityProperty, value);
        }
        
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Both grid heights are cached because UpdateBar splits the covered height between
            // them and UpdatePeakHold picks a line from them.
            m_lowerHeight = lowerGrid.ActualHeight;
            m_upperHeight = upperGrid.ActualHeight;
            m_totalHeight = m_lowerHeight + m_upperHeight;

            Update();
        }

        private void Update()
        {
            UpdateBar();
            UpdatePeakHold();
            UpdateOverloadIndicators();
        }

        private void UpdateBar()
        {
            // Signal amplitude dBFS transformation to the pixels
            m_signalAmpPixels = MeterTableScale.GetMeterFill(m_displayedDb, DisplayType);
            // Example: a fill of 0.5 with a total height of 200 gives 100 lit pixels. The limit of
            // total - 1 keeps at least one pixel covered.
            m_signalAmpPixelsAdjusted = m_signalAmpPixels * m_totalHeight;
            if (m_signalAmpPixelsAdjusted > m_totalHeight - 1) // the bargraph must stay inside the layout
                m_signalAmpPixelsAdjusted = m_totalHeight - 1;
            if (m_signalAmpPixelsAdjusted < 0.0)
                m_signalAmpPixelsAdjusted = 0.0;
            // The covered height is measured from the top. With an upper grid of 60 and a lower
            // grid of 140, a covered height of 100 puts 60 on the upper mask and 40 on the lower
            // mask.
            double avail = Math.Ceiling(m_totalHeight - m_signalAmpPixelsAdjusted);
            if (avail != m_coveredHeight)
            {
                m_coveredHeight = avail;
                if (m_coveredHeight > m_upperHeight)
                {
                    upperMask.Value = m_upperHeight;
                    lowerMask.Value = m_coveredHeight - m_upperHeight;
                }
                else
                {
                    upperMask.Value = m_coveredHeight;
                    lowerMask.Value = 0;
                }
            }
        }

        private void UpdatePeakHold()
        {
            if (!m_needToDisplayPeaks)
                return;

            // The position is in pixels from the bottom of the bar. At or below the lower grid's
            // height the lower line is used; above it, the upper line is used with the lower
            // height subtracted. With a lower grid of 140 and peakPos 150, the upper line gets a
            // bottom margin of 10.
            double peakPos = MeterTableScale.GetMeterFill(m_outputDbValue, DisplayType) * m_totalHeight - 1;
            if (peakPos < 0.0)
                peakPos = 0.0;
            if (peakPos <= m_lowerHeight - 1)
            {
                // One Thickness is shared by both lines, so its Bottom holds whichever line was
                // positioned last. The comparison skips rewriting the margin when nothing moved.
                if (m_peakMargin.Bottom != peakPos)
                {
                    upperPeakLine.Opacity = 0;
                    lowerPeakLine.Opacity = 1;
                    m_peakMargin.Bottom = peakPos;
                    lowerPeakLine.Margin = m_peakMargin;
                }
            }
            else if (m_peakMargin.Bottom != peakPos - m_lowerHeight)
            {
                upperPeakLine.Opacity = 1;
                lowerPeakLine.Opacity = 0;
                m_peakMargin.Bottom = peakPos - m_lowerHeight;
                upperPeakLine.Margin = m_peakMargin;
            }
        }

        private void UpdateOverloadIndicators()
        {
            // Visibility is written only when it differs from the current state, and each border
            // always follows its LED.
            if (m_isAnyChannelOverloaded)
            {
                if (overloadLed.Visibility != Visibility.Visible)
                {
                    overloadLed.Visibility = Visibility.Visible;
                    overloadBorder.Visibility = Visibility.Visible;
                }
            }
            else if (overloadLed.Visibility != Visibility.Hidden)
            {
                overloadLed.Visibility = Visibility.Hidden;
                overloadBorder.Visibility = Visibility.Hidden;
            }
            // The flag is published on every redraw through the read-only Overload0dB property;
            // Overload6dB is published the same way below.
            SetValue(Overload0dBProperty, m_isAnyChannelOverloaded);

            if (m_isAnyChannelOverThreshold)
            {
                if (overThresholdLed.Visibility != Visibility.Visible)
                {
                    overThresholdLed.Visibility = Visibility.Visible;
                    overThresholdBorder.Visibility = Visibility.Visible;
                }
            }
            else if (overThresholdLed.Visibility != Visibility.Hidden)
            {
                overThresholdLed.Visibility = Visibility.Hidden;
                overThresholdBorder.Visibility = Visibility.Hidden;
            }
            SetValue(Overload6dBProperty, m_isAnyChannelOverThreshold);
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // Resetting both levels before the first redraw stops a reused control from showing
            // stale values.
            if (IsVisible)
            {
                m_displayedDb = INIT_DISPLAY_DB_VAL;
                m_outputDbValue = INIT_DISPLAY_DB_VAL;
                Update();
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
                // One tick runs right away so the bar shows the current levels without waiting for
                // the next timer interval.
                s_refreshTimer_Tick(sender, null);
                if (s_refreshTimer != null)
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
            else if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }
    }
}
