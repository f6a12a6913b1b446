/*
 * Drives a vertical level-meter bar that shows the loudest of a group of meter readings, chosen
 * from a shared list by bar index. One static timer, started when the first control is built,
 * calls every loaded bar's tick handler; each control subscribes on Load and unsubscribes on
 * Unload. Each tick converts raw linear readings to decibels, moves the displayed level toward the
 * peak at a time-scaled rate, then redraws the fill height and the overload flag. Changing the bar
 * index, the list or the scale resets the displayed level and redraws at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using System.Windows.Threading;
using System.Diagnostics;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib.Ranges;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for OverviewSignalMeterBar.xaml
    /// </summary>
    internal partial class OverviewSignalMeterBar : UserControl
    {
        public OverviewSignalMeterBar()
        {
            // Sets the scale before InitializeComponent so ScaleMin and ScaleMax hold values
            // before any size or property callback can redraw the bar.
            SaveView(MeterDisplayType.PPM);

            this.InitializeComponent();

            // Aliased edges keep the fill boundary on whole pixels rather than blurring it across
            // two rows.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            // The timer is static, so only the first instance creates it and every later bar
            // shares the same tick source and interval.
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
        /// Snapshot of SingleMeterBars taken when that property changes, so later edits to the
        /// bound list are not seen until the property is set again.
        /// </summary>
        private readonly List<SingleMeterBarInfo> m_singleMeterBarInfos = new List<SingleMeterBarInfo>();
        private int m_meterBarNo;
        private MeterDisplayType curMeterType;
        private double ScaleMin;
        private double ScaleMax;

        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register(nameof(BarNo), typeof(int), typeof(OverviewSignalMeterBar), new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register(nameof(SingleMeterBars), typeof(List<SingleMeterBarInfo>), typeof(OverviewSignalMeterBar), new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        public static readonly DependencyProperty LargeScaleProperty = DependencyProperty.Register(nameof(LargeScale), typeof(bool), typeof(OverviewSignalMeterBar), new UIPropertyMetadata(false, OnLargeScaleChanged));

        public static readonly DependencyProperty OverloadProperty = DependencyProperty.Register(nameof(Overload), typeof(bool), typeof(OverviewSignalMeterBar), new UIPropertyMetadata(false));

        public static readonly DependencyProperty ShowOverloadProperty = DependencyProperty.Register(nameof(ShowOverload), typeof(bool), typeof(OverviewSignalMeterBar), new UIPropertyMetadata(false));


        /// <summary>
        /// Returns null when BarNo is out of range, which makes the tick treat the bar as silent.
        /// </summary>
        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (m_meterBarNo >= 0 && m_meterBarNo < m_singleMeterBarInfos.Count)
                {
                    return m_singleMeterBarInfos[m_meterBarNo];
                }

                return null;
            }
        }

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var me = (OverviewSignalMeterBar)source;
            // Mirrors BarNo into a field so the tick path avoids a dependency-property lookup on
            // every timer interval.
            me.m_meterBarNo = me.BarNo;

            if (me.SingleMeterBars != null)
            {
                // The BarNo event args are passed on unread, only to rerun the rebuild with the
                // new index.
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
            var me = (OverviewSignalMeterBar)source;
            me.m_singleMeterBarInfos.Clear();

            if (me.SingleMeterBars == null)
            {
                me.Visibility = Visibility.Collapsed;
                return;
            }

            // An index outside the list hides the bar: for example, BarNo 3 with three entries
            // collapses it.
            me.m_singleMeterBarInfos.AddRange(me.SingleMeterBars.ToArray());

            if (me.m_meterBarNo < 0 || me.m_meterBarNo >= me.m_singleMeterBarInfos.Count)
            {
                me.Visibility = Visibility.Collapsed;
                return;
            }

            // A zero timestamp makes the next fill update write the rectangle even if the pixel
            // count is unchanged.
            me.m_fillPixTimestamp = 0;
            me.m_meterNewDb = s_initDisplayDbVal;
            me.UpdateFromMeterValue();
            me.Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        private static void OnLargeScaleChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var me = (OverviewSignalMeterBar)source;

            // Rebuilds the scale limits and redraws at once instead of waiting for the next tick.
            me.SaveView(MeterDisplayType.PPM);
            me.UpdateFromMeterValue();
        }

        public bool LargeScale
        {
            get { return (bool)GetValue(LargeScaleProperty); }
            set { SetValue(LargeScaleProperty, value); }
        }

        /// <summary>
        /// Read-only from outside; only UpdateOverloadLabel sets it through SetValue.
        /// </summary>
        public bool Overload
        {
            get { return (bool)GetValue(OverloadProperty); }
        }

        public bool ShowOverload
        {
            get { return (bool)GetValue(ShowOverloadProperty); }
            set { SetValue(ShowOverloadProperty, value); }
        }

        private void SaveView(MeterDisplayType meterDisplayType)
        {
            curMeterType = meterDisplayType;
            // Converts the scale limits from decibels to linear amplitude: if MinScaleVal returned
            // -60, ScaleMin would be 10^(-3) = 0.001.
            ScaleMin = Math.Pow(10.0, 0.05 * MeterTableScale.MinScaleVal(curMeterType));
            ScaleMax = Math.Pow(10.0, 0.05 * MeterTableScale.MaxScaleVal(curMeterType));
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // The fill is measured against the inner element's height, which stays zero until the
            // first size change.
            m_meterHeight = SignalMeterBar.ActualHeight;
            UpdateFromMeterValue();
        }

        const double s_initDisplayDbVal = -43;
        private double m_meterNewDb = s_initDisplayDbVal;
        private bool m_Overload;

        private static DispatcherTimer s_refreshTimer;
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            // Starts at the floor value, so a hidden bar, a missing MeterInfo or only invalid
            // readings let the display fall back to -43 dB.
            double maxMeterVal = s_initDisplayDbVal;
            m_Overload = false;

            if (MeterInfo != null && IsVisible)
            {
                foreach (var meter in MeterInfo.MeterEntries)
                {
                    var val = MeterSlots.GetRawMeterValue(meter);
                    double newVal;
                    if (double.IsNaN(val) || val <= 0)
                    {
                        newVal = s_initDisplayDbVal;
                    }
                    else
                    {
                        // Clamping before Log10 keeps the result within the scale: a reading of
                        // 1.0 gives 0 dB, and one below ScaleMin gives the scale minimum.
                        newVal = 20.0 * Math.Log10(RangeLimitHelper.RangeLimit(val, ScaleMin, ScaleMax));
                    }

                    maxMeterVal = Math.Max(maxMeterVal, newVal);

                    // Once any entry reports overload, the rest are not queried.
                    if (!m_Overload)
                    {
                        m_Overload = MeterSlots.GetMeterOverload(meter);
                    }
                }
            }

            var curPeriod = Stopwatch.GetTimestamp();
            // Elapsed seconds since the previous tick make the movement rate independent of timer
            // jitter; on the very first tick the stored timestamp is zero, so the step is large
            // and the clamp below brings the level straight to the target.
            var secPeriod = (curPeriod - m_meterTimestamp) / (double)Stopwatch.Frequency;
            m_meterTimestamp = curPeriod;

            bool increasing = (maxMeterVal >= m_meterNewDb);
            double deltaDb = MeterTableScale.GetScaledDeltaDb(increasing, m_meterNewDb, curMeterType);
            deltaDb *= secPeriod;

            // Limits the step so it never overshoots: at -20 dB with target -10 and a 0.05 s
            // period, a rate of 100 dB/s moves it to -15, while 300 dB/s would reach 15 and is cut
            // to 10, landing on -10.
            if (increasing)
            {
                deltaDb = Math.Min(deltaDb, maxMeterVal - m_meterNewDb);
            }
            else
            {
                deltaDb = Math.Max(deltaDb, maxMeterVal - m_meterNewDb);
            }

            m_meterNewDb += deltaDb;

            UpdateFromMeterValue();
        }

        /// <summary>
        /// Seconds between forced rewrites of an unchanged fill value.
        /// </summary>
        const double s_UpdateMeterHeightChange = 0.2;
        double m_oldFillPixels;
        long m_fillPixTimestamp = 0;
        long m_meterTimestamp;
        double m_meterHeight;

        private void UpdateFillBar()
        {
            double fillHeight = MeterTableScale.GetMeterFill(m_meterNewDb, curMeterType) * m_meterHeight;
            // The fill is clamped to [0, height-1]; with a height of 100 and a fraction of 0.3 the
            // unfilled top is ceil(100 - 30) = 70 pixels, and a full meter still leaves 1 pixel.
            fillHeight = Math.Min(fillHeight, m_meterHeight - 1);
            fillHeight = Math.Max(fillHeight, 0);

            double newFill = Math.Ceiling(m_meterHeight - fillHeight);

            bool forceUpdate = false;
            if (newFill != m_oldFillPixels)
            {
                m_oldFillPixels = newFill;
                forceUpdate = true;
            }

            var curStamp = Stopwatch.GetTimestamp();
            // A changed pixel count writes at once; otherwise the same value is rewritten at most
            // every 0.2 s, measured in Stopwatch ticks.
            if (forceUpdate
                || ((curStamp - m_fillPixTimestamp) > Stopwatch.Frequency * s_UpdateMeterHeightChange))
            {
                m_fillPixTimestamp = Stopwatch.GetTimestamp();
                FillRectangle.Value = m_oldFillPixels;
            }
        }

        private void UpdateOverloadLabel()
        {
            bool newVisib = ShowOverload
                && m_Overload;

            // Writes only on a change so bindings on Overload are not notified every tick.
            if (Overload != newVisib)
            {
                SetValue(OverloadProperty, newVisib);
            }
        }

        private void UpdateFromMeterValue()
        {
            UpdateFillBar();
            UpdateOverloadLabel();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Subscribing here and unsubscribing in OnUnload stops a reloaded control from
                // getting duplicate ticks, and frees an unloaded control from the static timer's
                // delegate list.
                s_refreshTimer.Tick += s_refreshTimer_Tick;
            }

            // Each load starts the display at the floor, so the bar rises from empty.
            m_meterNewDb = s_initDisplayDbVal;

            UpdateFromMeterValue();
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
