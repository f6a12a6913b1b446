/*
 * Draws a single thin vertical meter bar for the entry that BarNo selects from SingleMeterBars,
 * with LargeScale choosing between two display types. A static DispatcherTimer, created by the
 * first instance, calls s_refreshTimer_Tick on each subscribed instance. The tick reads one value
 * per meter entry through MeterSlots.MenuTable.UncheckAction, converts it to dB, stores the result
 * in m_meterValueDb and calls RedrawMeter. RedrawMeter turns that value into a pixel offset using
 * MeterSlots.MenuConverter.ToggleDevice and the height of meterBorder, and pushes it to meterValue
 * when it changes or when more than 0.2 s have passed since the last push. Load, unload and
 * visibility handlers add and remove the Tick subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using PRIRORA.NetworkTypes;
using PRIRORA.MeterSlotsLib;
using PRIRORA.DisplayUtils;
namespace BrariTor
{
    /// <summary>
    /// Interaction logic for OverviewCompressorMeterBar.xaml
    /// </summary>
    internal partial class OverviewCompressorMeterBar
    {
        #region INIT_DISPLAY_VAL

        private const double INIT_DISPLAY_DB_VAL = 0;

        #endregion INIT_DISPLAY_VAL

        #region s_refreshTimer

        /// <summary>
        /// Shared by every instance; the first constructor creates and enables it with an interval
        /// of MeterSlots.RegistryConverter.versionCount milliseconds.
        /// </summary>
        static System.Windows.Threading.DispatcherTimer s_refreshTimer = null;
        #endregion s_refreshTimer

        #region Properties
        #region BarNo

        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register("BarNo", typeof(int), typeof(OverviewCompressorMeterBar), new UIPropertyMetadata(-1, OnBarNoPropertyChanged));
        /// <summary>
        /// Only updates m_barNoCache, so set BarNo before SingleMeterBars: the range check and the
        /// visibility decision happen only when the list changes.
        /// </summary>
        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverviewCompressorMeterBar so = source as OverviewCompressorMeterBar;

            so.m_barNoCache = so.BarNo;
        }

        public int BarNo
        {
            get { return ((int)(base.GetValue(BarNoProperty))); }
            set { base.SetValue(BarNoProperty, value); }
        }
        #endregion BarNo

        #region SingleMeterBars

        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register("SingleMeterBars", typeof(List<MeterFormatConverter.SingleMeterBarInfo>), typeof(OverviewCompressorMeterBar)
            , new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        /// <summary>
        /// Copies the list and hides the bar when the list is null or m_barNoCache is outside
        /// 0..Count-1; otherwise it resets to 0 dB, redraws and shows the bar.
        /// </summary>
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverviewCompressorMeterBar so = source as OverviewCompressorMeterBar;

            so.m_singleMeterBars.Clear();
            if (so.SingleMeterBars == null)
            {
                so.Visibility = Visibility.Hidden;
                return;
            }
            so.m_singleMeterBars.AddRange(so.SingleMeterBars.ToArray<MeterFormatConverter.SingleMeterBarInfo>());

            if (so.m_barNoCache < 0 || so.m_barNoCache >= so.m_singleMeterBars.Count)
            {
                so.Visibility = Visibility.Hidden;
                return;
            }

            // Zeroing m_lastUpdate makes the elapsed time in RedrawMeter equal to the raw
            // timestamp, so the next redraw pushes its value unless that timestamp is itself below
            // 0.2 s worth of ticks.
            so.m_lastUpdate = 0;
            if (so.MeterInfo != null)
            {
                so.m_meterNums.Clear();

                foreach (MeterEntry me in so.MeterInfo.MeterEntries)
                {
                    so.m_meterNums.Add(me.MeterNum);
                }
            }

            so.m_meterValueDb = 0;

            so.RedrawMeter();

            so.Visibility = Visibility.Visible;
        }

        public List<MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get { return ((List<MeterFormatConverter.SingleMeterBarInfo>)(GetValue(SingleMeterBarsProperty))); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }
        #endregion SingleMeterBars

        #region LargeScale
        public static readonly DependencyProperty LargeScaleProperty = DependencyProperty.Register("LargeScale", typeof(bool), typeof(OverviewCompressorMeterBar), new UIPropertyMetadata(false, OnLargeScaleChanged));
        /// <summary>
        /// LargeScale picks DISPLAY_TYPE_VERTICAL_THIN_LARGE and otherwise
        /// DISPLAY_TYPE_VERTICAL_THIN_SMALL; RedrawMeter applies the new type to the cached dB
        /// value at once.
        /// </summary>
        private static void OnLargeScaleChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverviewCompressorMeterBar so = source as OverviewCompressorMeterBar;

            so.m_largeScale = so.LargeScale;

            so.m_displayType = so.m_largeScale ? MeterDisplayType.DISPLAY_TYPE_VERTICAL_THIN_LARGE : MeterDisplayType.DISPLAY_TYPE_VERTICAL_THIN_SMALL;

            so.RedrawMeter();
        }

        public bool LargeScale
        {
            get { return ((bool)(GetValue(LargeScaleProperty))); }
            set { SetValue(LargeScaleProperty, value); }
        }
        #endregion LargeScale
        #endregion Properties

        #region CTOR


        /// <summary>
        /// CTOR
        /// </summary>
        public OverviewCompressorMeterBar()
        {
            #region Storage

            this.m_meterNums = new List<int>();

            #endregion Storage

            this.InitializeComponent();

            // Aliased edge mode turns off anti-aliasing for this control, so the bar's edges are
            // drawn sharp instead of blended.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            // Only the first instance creates the timer; later instances reuse it.
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSlots.RegistryConverter.versionCount);
                s_refreshTimer.IsEnabled = true;
            }
        }

        #endregion CTOR

        #region Properties

        /// <summary>
        /// Entry at the cached index, or null when the index is out of range, in which case ticks
        /// store 0 dB.
        /// </summary>
        private MeterFormatConverter.SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (m_barNoCache >= 0 && m_barNoCache < m_singleMeterBars.Count)
                    return m_singleMeterBars[m_barNoCache];
                else
                    return null;
            }
        }

        #endregion Properties

        #region Public methods



        /// <summary>
        /// Height comes from meterBorder, and the redraw keeps the pixel offset in step with the
        /// new size.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            m_meterHeight = this.meterBorder.ActualHeight;
            this.RedrawMeter();
        }

        #endregion Public methods

        #region Event handler

        /// <summary>
        /// When the bar is hidden or has no entry, 0 dB is stored without reading any values.
        /// </summary>
        void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Paired with ShowDevice in the finally block, so both calls run even when reading
                // a value throws.
                Utils.CommandTableAspectToken.UncheckRegistry("OverviewCompressorMeterBar.RefreshTimerTick");

                double meterDataMax = 0;
                if (this.MeterInfo != null && IsVisible == true)
                {
                    double meterValue;
                    double meterValuedB;

                    foreach (MeterEntry me in this.MeterInfo.MeterEntries)
                    {
                        meterValue = MeterSlots.MenuTable.UncheckAction(me.MeterNum, me.MeterType);

                        // NaN, zero and negative readings have no logarithm and count as 0 dB; a
                        // reading of 0.5 gives 20 * log10(0.5), about -6.02 dB.
                        if (Double.IsNaN(meterValue) || (meterValue <= 0.0f))
                        {
                            meterValuedB = 0;
                        }
                        else
                        {
                            meterValuedB = 20 * Math.Log10(meterValue);
                        }

                        meterDataMax = Math.Min(meterDataMax, meterValuedB);
                    }
                }
                m_meterValueDb = meterDataMax;

                this.RedrawMeter();
            }
            finally
            {
                Utils.CommandTableAspectToken.ShowDevice();
            }
        }

        /// <summary>
        /// Scales the relative value by the height, clamps it to 0..height-1 and converts it to a
        /// top offset; a height of 80 and a relative value of 0.5 give 40 pixels and a top of 40.
        /// </summary>
        private void RedrawMeter()
        {
            double relativeMeterValue = MeterSlots.MenuConverter.ToggleDevice(m_meterValueDb, m_displayType);
            double meterDataPixelHeight = relativeMeterValue * m_meterHeight;
            meterDataPixelHeight = Math.Min(meterDataPixelHeight, m_meterHeight - 1);
            meterDataPixelHeight = Math.Max(meterDataPixelHeight, 0);
            double top = Math.Ceiling(m_meterHeight - meterDataPixelHeight);

            bool change = false;
            if (top != m_meterValuePixelHeightCache)
            {
                m_meterValuePixelHeightCache = top;
                change = true;
            }

            // Stopwatch.Frequency is ticks per second, so Frequency * 0.2 is 200 ms; an unchanged
            // value is still written once more than that has passed since the last write, for
            // example 2,000,000 ticks at a 10 MHz frequency.
            if (change || System.Diagnostics.Stopwatch.GetTimestamp() - m_lastUpdate > System.Diagnostics.Stopwatch.Frequency * 0.2)
            {
                m_lastUpdate = System.Diagnostics.Stopwatch.GetTimestamp();
                this.meterValue.Value = m_meterValuePixelHeightCache;
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // Resets to 0 dB and redraws before subscribing so the bar starts from a known level.
            if (IsVisible)
            {
                m_meterValueDb = 0;
                RedrawMeter();

                if (s_refreshTimer != null)
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            // Removes the delegate for this instance's handler; the shared timer keeps running for
            // other instances.
            if (s_refreshTimer != null)
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On becoming visible the bar resets to 0 dB and subscribes again; when hidden it
            // unsubscribes, so a hidden bar does no tick work.
            if (IsVisible)
            {
                m_meterValueDb = 0;
                RedrawMeter();
                if (s_refreshTimer != null)
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
            }
            else
            {
                if (s_refreshTimer != null)
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
            }
        }
        #endregion Event handler

        #region Storage

        List<int> m_meterNums;
        /// <summary>
        /// Matches BarNo's default of -1, so a list assigned before BarNo is set leaves the bar
        /// hidden.
        /// </summary>
        int m_barNoCache = -1;
        double m_meterValueDb = 0;
        MeterDisplayType m_displayType = MeterDisplayType.DISPLAY_TYPE_VERTICAL_THIN_SMALL;
        bool m_largeScale = false;
        List<MeterFormatConverter.SingleMeterBarInfo> m_singleMeterBars = new List<MeterFormatConverter.SingleMeterBarInfo>();
        double m_meterHeight = 0;
        /// <summary>
        /// Last top offset, compared in RedrawMeter to detect a change.
        /// </summary>
        double m_meterValuePixelHeightCache = 0;
        /// <summary>
        /// Stopwatch timestamp of the last write to meterValue, or 0 to force the next write.
        /// </summary>
        long m_lastUpdate = 0;
        #endregion Storage
    }
}
