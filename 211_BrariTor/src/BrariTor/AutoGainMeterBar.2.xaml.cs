/*
 * Drives a vertical level meter for one bar of a shared list of meter groups, showing the loudest
 * reading among that bar's entries. Assigning SingleMeterBars copies the list and uses BarNo as
 * the index to pick the bar's SingleMeterBarInfo, or hides the control if the index is out of
 * range. A static dispatcher timer, shared by every instance, fires each
 * RegistryConverter.RefreshTime milliseconds. Each visible instance hooks its tick, converts each
 * reading to decibels and hands the maximum to ClearPlugin, which turns it into the m_Mask value.
 * BarNo must be set before SingleMeterBars, since only the SingleMeterBars change runs the
 * selection.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Timers;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for AutoGainMeterBar.xaml
    /// </summary>
    internal partial class AutoGainMeterBar : UserControl
    {
        /// <summary>
        /// timer to control the refresh rate of the meter value
        /// </summary>
        private static DispatcherTimer s_refreshTimer;


        /// <summary>
        /// Level in dB that ClearPlugin draws. It starts at, and is reset to, the same -43 floor
        /// that missing or non-positive readings map to.
        /// </summary>
        private double m_DisplayDB = InitDisplayDbVal;
        /// <summary>
        /// index number of the meter bar in SingleMeterBars
        /// </summary>
        public int BarNo { get; set; }

        private const double InitDisplayDbVal = -43;
        private const MeterDisplayType DisplayType = MeterDisplayType.AUTOGAIN;

        private double m_percentage;            // percentage of current display
        private double m_TargetH;               // height

        /// <summary>
        /// Last value written to m_Mask. ClearPlugin writes only when the new count differs, so
        /// ticks at an unchanged level set no property.
        /// </summary>
        private double lastCount;                   // last heightmask value
                                                
        private readonly List<SingleMeterBarInfo> m_SingleMeterBar = new List<SingleMeterBarInfo>();
        private readonly List<int> m_MeterIdxList = new List<int>();

        /// <summary>
        /// Construct
        /// </summary>
        public AutoGainMeterBar()
        {
            BarNo = -1;
            InitializeComponent();

            // Set up timer to trigger update meter bar event
            if (s_refreshTimer == null)
            {
                // Only the first instance creates the timer. Later instances reuse it and add
                // their own Tick handler when they become visible. DispatcherPriority.Send runs
                // ticks ahead of other queued dispatcher work.
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                                     {
                                         Interval =
                                             TimeSpan.FromMilliseconds(RegistryConverter.RefreshTime),
                                         IsEnabled = true
                                     };
            }
        }
        #region Dependency properties

        /// <summary>
        /// WPF raises this callback only when a different list reference is assigned, so edits
        /// inside the same list are not seen until a new list is set.
        /// </summary>
        public static readonly DependencyProperty SingleMeterBarsProperty =
                DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>),
                typeof(AutoGainMeterBar), new PropertyMetadata((s, e) =>
                {
                    AutoGainMeterBar view = (AutoGainMeterBar)s;
                    view.SortVector();
                }));
        private SingleMeterBarInfo MeterInfo 
        {
            get { 
                if (this.BarNo >= 0 && this.BarNo < m_SingleMeterBar.Count)
                {
                    return m_SingleMeterBar[this.BarNo];
                }
                return null;
            }
        }
        /// <summary>
        /// meter bar information
        /// </summary>
        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }
        private void SortVector()
        {
            m_SingleMeterBar.Clear();
            if (SingleMeterBars == null)
            {
                this.Visibility = Visibility.Hidden;
                return;
            }

            // The items are copied into a private list, so later edits to the caller's list cannot
            // shift the selection.
            m_SingleMeterBar.AddRange(SingleMeterBars.ToArray());
            if (this.BarNo < 0 || this.BarNo >= m_SingleMeterBar.Count)
            {
                this.Visibility = Visibility.Hidden;
                return;
            }

            if (this.MeterInfo != null)
            {
                m_MeterIdxList.Clear();
                foreach (MeterEntry entry in this.MeterInfo.MeterEntries)
                {
                    m_MeterIdxList.Add(entry.MeterNum);
                }
            }

            this.m_DisplayDB = InitDisplayDbVal;
            ClearPlugin();
            this.Visibility = Visibility.Visible;
        }

        #endregion


        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // The value is read after the base call so ActualHeight reflects the new layout. Until
            // the first layout m_TargetH is 0, which makes ClearPlugin compute a count of 0.
            this.m_TargetH = this.gridMeterHolder.ActualHeight;

            ClearPlugin();
        }
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // MarkPixels is paired with DisplayPixels in the finally block, so the pair stays
                // balanced even if fetching a reading throws.
                AnimationDataExtractor.MarkPixels("AutoGainMeterBar.RefreshTimerTick");
                double displayDB = InitDisplayDbVal;
                if (this.MeterInfo != null && this.IsVisible)
                {
                    foreach (MeterEntry entry in this.MeterInfo.MeterEntries)
                    {
                        double value = MeterCalculatorUtility.FetchProperty(entry.MeterNum, entry.MeterType);
                        double newDB;
                        // A reading of 1 gives 0 dB and 0.5 gives about -6.02 dB. NaN, zero and
                        // negative readings cannot go through Log10, so they fall back to the -43
                        // floor.
                        if (Double.IsNaN(value) || value <= 0)
                        {
                            newDB = InitDisplayDbVal;
                        }
                        else
                        {
                            newDB = 20 * Math.Log10(value);
                        }
                        // This keeps the loudest entry: readings 0.5 and 0.1 give -6.02 and -20
                        // dB, so -6.02 is drawn. Anything below -43 is lifted to that floor
                        // because displayDB starts there.
                        displayDB = Math.Max(displayDB, newDB);
                    }
                }
                else
                {
                    displayDB = InitDisplayDbVal;
                }

                this.m_DisplayDB = displayDB;
                ClearPlugin();
            }
            finally
            {
                AnimationDataExtractor.DisplayPixels();
            }
        }

        private void ClearPlugin()
        {
            m_percentage = MeterDataConverter.ConvertDbToPercentage(m_DisplayDB, DisplayType);
            double displayHeight = m_percentage * m_TargetH;
            // With m_TargetH 200, a fraction of 0.3 gives 60 px and a count of ceil(140) = 140. A
            // fraction of 1.2 gives 240, capped at 199, so the count is 1.
            if (displayHeight > m_TargetH-1)
            {
                displayHeight = m_TargetH-1;
            }
            if (displayHeight < 0)
            {
                displayHeight = 0;
            }
            double count = Math.Ceiling(m_TargetH - displayHeight);

            if (count != lastCount)
            {
                lastCount = count;
                m_Mask.Value = lastCount;
            }
        }
        /// <summary>
        /// Visible bars subscribe to the shared timer and hidden ones unsubscribe, so ticks only do
        /// work for bars on screen. The level is reset to the floor first so an old level is not
        /// shown on reappearing.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                this.m_DisplayDB = InitDisplayDbVal;
                ClearPlugin();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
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
