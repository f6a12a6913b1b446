/*
 * Drives a horizontal gain-reduction meter for one bar selected by BarNo from a shared
 * SingleMeterBars list, drawing the deepest negative decibel reading among that bar's entries.
 * BarNo's callback copies it into m_BarNo, SingleMeterBars copies the list and picks the bar or
 * hides the control, and LargeScale switches between two gain-reduction scales. A static
 * dispatcher timer shared by all instances calls each subscribed instance's tick, which computes
 * the level and passes it to ClearSelection. ClearSelection converts the level to a width for
 * m_Mask and writes it when the width changes. It also writes on any call made more than 0.2 s
 * after the last write.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.MeterSlotsLib;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.WpfCustomControls;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for SSCompressorMeterBar.xaml
    /// </summary>
    internal partial class SSCompressorMeterBar: UserControl
    {
        #region data structure

        List<SingleMeterBarInfo> m_SingleMeterBar = new List<SingleMeterBarInfo>();
        /// <summary>
        /// MeterNum of each entry of the selected bar, rebuilt whenever a new SingleMeterBars list
        /// selects a valid bar.
        /// </summary>
        List<int> MeterIdxList = new List<int>();

        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (this.m_BarNo >= 0 && this.m_BarNo < m_SingleMeterBar.Count)
                {
                    return m_SingleMeterBar[this.m_BarNo];
                }
                return null;
            }
        }

        #endregion


        #region private data

        private const double INIT_DISPLAY_DB_VAL = 0;

        /// <summary>
        /// timer to control the refresh rate of the meter value
        /// </summary>
        private static DispatcherTimer s_refreshTimer = null;


        /// <summary>
        /// MeterInfo reads this index. It starts at 0 and changes only in OnBarNoPropertyChanged,
        /// so until BarNo gets a value other than its default of -1, the first bar is used.
        /// </summary>
        private int m_BarNo = 0;

        /// <summary>
        /// The scale passed to ConvertDbToPercentage. Only OnLargeScaleChanged switches it, based
        /// on LargeScale.
        /// </summary>
        private MeterDisplayType m_MeterDisplayType = MeterDisplayType.GainReductionCompressor;
        private bool m_meterLarge = false;

        /// <summary>
        /// Stopwatch timestamp of the last write to m_Mask, used by the 0.2 s rewrite test in
        /// ClearSelection.
        /// </summary>
        long m_lastUpdatedTick = 0;                 // last time update meter value
        /// <summary>
        /// The width most recently computed for m_Mask, compared with each new value to detect a
        /// change.
        /// </summary>
        double m_DataModified = 0;                  // last mask value
        double m_DisplayDB = 0;                     // display db
        /// <summary>
        /// Meter length in pixels. It is taken from the grid's ActualWidth, because this bar runs
        /// horizontally, and is 0 until the first layout.
        /// </summary>
        double m_TargetH = 0;                       // meter length


        #endregion

        /// <summary>
        /// Construct
        /// </summary>
        public SSCompressorMeterBar()
        {
            InitializeComponent();

            // Set up timer to trigger update meter bar event
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(RegistryConverter.RefreshTime);
                s_refreshTimer.IsEnabled = true;
            }
        }
        #region Dependency properties

        public static readonly DependencyProperty BarNoProperty =
              DependencyProperty.Register("BarNo", typeof(int), typeof(SSCompressorMeterBar),
                            new UIPropertyMetadata(-1, OnBarNoPropertyChanged));
        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            SSCompressorMeterBar view = (SSCompressorMeterBar)source;
            // Only the field changes. Visibility and the entry list are decided when
            // SingleMeterBars is assigned, so BarNo must be set first for the selection to apply
            // then.
            view.m_BarNo = view.BarNo;
        }

        /// <summary>
        /// index number of the meter bar in SingleMeterBars
        /// </summary>
        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }


        public static readonly DependencyProperty SingleMeterBarsProperty =
                DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>),
                typeof(SSCompressorMeterBar), new PropertyMetadata(OnSingleMeterBarsPropertyChanged));
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            SSCompressorMeterBar view = (SSCompressorMeterBar)source;

            view.m_SingleMeterBar.Clear();
            if(view.SingleMeterBars == null)
            {
                view.Visibility = Visibility.Hidden;
                return;
            }

            // The items are copied into a private list, so later edits to the caller's list do not
            // affect it. WPF raises this callback only when a different list reference is
            // assigned.
            view.m_SingleMeterBar.AddRange(view.SingleMeterBars.ToArray());
            if (view.m_BarNo < 0 || view.m_BarNo >= view.m_SingleMeterBar.Count)
            {
                view.Visibility = Visibility.Hidden;
                return;
            }

            // Zeroing the timestamp makes ClearSelection measure the elapsed time against zero, so
            // the next call writes the mask for the new selection even if the width is unchanged.
            view.m_lastUpdatedTick = 0;

            if (view.MeterInfo != null)
            {
                view.MeterIdxList.Clear();
                foreach (MeterEntry entry in view.MeterInfo.MeterEntries)
                {
                    view.MeterIdxList.Add(entry.MeterNum);
                }
            }

            view.m_DisplayDB = 0;
            view.ClearSelection();
            view.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// meter bar information
        /// </summary>
        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }


        public static readonly DependencyProperty LargeScaleProperty =
              DependencyProperty.Register("LargeScale", typeof(bool), typeof(SSCompressorMeterBar),
                            new UIPropertyMetadata(false, OnLargeScaleChanged));
        private static void OnLargeScaleChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            SSCompressorMeterBar view = (SSCompressorMeterBar)source;
            view.m_meterLarge = view.LargeScale;
            // The two scales map the same dB value to different fractions of the length. Redrawing
            // here applies the new scale without waiting for the next tick.
            view.m_MeterDisplayType = (view.m_meterLarge) ? MeterDisplayType.GainReductionCompressorLarge : 
                                                           MeterDisplayType.GainReductionCompressor;
            view.ClearSelection();
        }

        /// <summary>
        /// use the large meter scale
        /// </summary>
        public bool LargeScale
        {
            get { return (bool)GetValue(LargeScaleProperty); }
            set { SetValue(LargeScaleProperty, value); }
        }


        #endregion


        #region Events


        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            this.m_TargetH = this.gridMeterHolder.ActualWidth;
            ClearSelection();
        }
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // MarkPixels is paired with DisplayPixels in the finally block, so the pair stays
                // balanced even if a fetch throws.
                AnimationDataExtractor.MarkPixels("SSCompressorMeterBar.RefreshTimerTick");
                double displayDB = INIT_DISPLAY_DB_VAL;
                if (this.MeterInfo != null && this.IsVisible)
                {
                    foreach (MeterEntry entry in MeterInfo.MeterEntries)
                    {
                        double value = MeterCalculatorUtility.FetchProperty(entry.MeterNum, entry.MeterType);
                        double newDB;
                        // NaN and non-positive readings count as 0 dB, which the minimum below
                        // never picks over a real reduction.
                        if (Double.IsNaN(value) || value <= 0)
                        {
                            newDB = INIT_DISPLAY_DB_VAL;
                        }
                        else
                        {
                            newDB = 20 * Math.Log10(value);
                        }
                        // Taking the minimum from a start of 0 keeps the deepest reduction and
                        // ignores readings at or above 0 dB. Readings 0.5 and 0.25 give about
                        // -6.02 and -12.04 dB, so -12.04 is drawn; a reading of 2 (+6.02 dB)
                        // leaves 0.
                        displayDB = Math.Min(displayDB, newDB);
                    }
                }
                else
                {
                    displayDB = INIT_DISPLAY_DB_VAL;
                }

                this.m_DisplayDB = displayDB;
                ClearSelection();
            }
            finally
            {
                AnimationDataExtractor.DisplayPixels();
            }

        }



        private void ClearSelection()
        {
            double percentage = MeterDataConverter.ConvertDbToPercentage(
                                                        this.m_DisplayDB, this.m_MeterDisplayType);
            double displayHeight = percentage * this.m_TargetH;
            // Clamped to 0..m_TargetH-1. With m_TargetH 300 and a fraction of 0.5, displayHeight
            // is 150 and newH is ceil(150) = 150. A fraction of 1 or more caps at 299, giving newH
            // 1.
            displayHeight = Math.Min(displayHeight, this.m_TargetH-1);
            displayHeight = Math.Max(displayHeight, 0);
            double newH = Math.Ceiling(this.m_TargetH - displayHeight);

            bool flag = false;
            if (newH != m_DataModified)
            {
                m_DataModified = newH;
                flag = true;
            }

            /*
             * Update the mask when it changed, otherwise at least every 200ms
             */
            if (flag || Stopwatch.GetTimestamp() - m_lastUpdatedTick > (Stopwatch.Frequency * 0.2))
            {
                m_lastUpdatedTick = Stopwatch.GetTimestamp();
                this.m_Mask.Value = m_DataModified;
            }
        }
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // When the control loads visible, it starts at 0 dB, draws once and attaches its tick
            // to the shared timer.
            if (this.IsVisible)
            {
                this.m_DisplayDB = 0;
                this.ClearSelection();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
        }

        /// <summary>
        /// Unregister on refresh timer when GUI is unloaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Detaching the handler means the shared static timer no longer calls this control
                // and no longer holds a reference to it through the delegate.
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
            }
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Showing resets the bar to 0 dB, redraws it and attaches the tick; hiding detaches
            // it, so hidden bars do no per-tick work.
            if (this.IsVisible)
            {
                this.m_DisplayDB = 0;
                this.ClearSelection();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
            else
            {
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
                }
            }
        }
        #endregion
    }
}
