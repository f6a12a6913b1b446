/*
 * Draws one level meter bar and a peak-hold line for the entry that BarNo selects from the
 * SingleMeterBars list. A static DispatcherTimer, created by the first instance, raises Tick for
 * every subscribed instance. Each tick reads the current and peak levels of all meter entries
 * through MeterSlots.MenuTable.ExitXmlFile, converts them to dB, keeps the highest and calls
 * Redraw. Redraw turns the cached dB values into pixel positions using
 * MeterSlots.MenuConverter.ToggleDevice and the height measured in OnRenderSizeChanged. Load,
 * unload and visibility handlers add or remove the Tick subscription, and FsMode sets the display
 * type and the dB floor used for missing or silent levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PRIRORA.WpfCustomControls;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for FenledexMeterBar.xaml
    /// </summary>
    internal partial class FenledexMeterBar
    {
        #region INIT_DISPLAY_VAL
        
        /// <summary>
        /// Floor in dB used while FsMode is off: levels that are NaN, zero or negative read as this
        /// value, and the bar resets to it.
        /// </summary>
        private const double INIT_DISPLAY_FENLEDEX_DB_VAL = 0;
        /// <summary>
        /// Floor in dB used while FsMode is on, which gives the bar a range down to -120 dB.
        /// </summary>
        private const double INIT_DISPLAY_FS_DB_VAL = -120;

        #endregion INIT_DISPLAY_VAL

        #region s_refreshTimer

        /// <summary>
        /// Shared by all instances of this class; the first constructor creates and starts it, and
        /// each instance joins or leaves by subscribing s_refreshTimer_Tick.
        /// </summary>
        static System.Windows.Threading.DispatcherTimer s_refreshTimer = null;
        #endregion s_refreshTimer

        #region Properties

        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register("BarNo", typeof(int), typeof(FenledexMeterBar), new UIPropertyMetadata(-1, OnBarNoPropertyChanged));
        /// <summary>
        /// Only copies the new index into m_barNoCache and neither redraws nor re-checks anything,
        /// so BarNo must be set before SingleMeterBars for the range check in
        /// OnSingleMeterBarsPropertyChanged to use it.
        /// </summary>
        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            FenledexMeterBar so = source as FenledexMeterBar;

            so.m_barNoCache = so.BarNo;
        }
        public int BarNo
        {
            get { return ((int)(base.GetValue(BarNoProperty))); }
            set { base.SetValue(BarNoProperty, value); }
        }



        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register("SingleMeterBars", typeof(List<MeterFormatConverter.SingleMeterBarInfo>), typeof(FenledexMeterBar)
            , new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        /// <summary>
        /// Copies the list into m_singleMeterBars and hides the bar when the list is null or
        /// m_barNoCache is outside 0..Count-1; otherwise it resets the meter to the current floor,
        /// redraws and shows the bar. For example, with three entries and m_barNoCache 3 the bar is
        /// hidden.
        /// </summary>
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            FenledexMeterBar so = source as FenledexMeterBar;

            // Cleared first so that a null list leaves no old entries behind MeterInfo.
            so.m_singleMeterBars.Clear();

            if (so.SingleMeterBars == null)
            {
                so.Visibility = Visibility.Hidden;
                return;
            }
            // ToArray copies the items, so later changes to the bound list are not seen until a
            // different list is assigned.
            so.m_singleMeterBars.AddRange(so.SingleMeterBars.ToArray<MeterFormatConverter.SingleMeterBarInfo>());


            if (so.m_barNoCache < 0 || so.m_barNoCache >= so.m_singleMeterBars.Count)
            {
                so.Visibility = Visibility.Hidden;
                return;
            }


            if (so.MeterInfo != null)
            {
                so.m_meterNums.Clear();

                foreach (MeterEntry me in so.MeterInfo.MeterEntries)
                {
                    so.m_meterNums.Add(me.MeterNum);
                }
            }


            // Starts from the floor so the bar does not keep showing the previous entry's level
            // until the next tick.
            so.m_meterValueCache = so.m_resetDb;

            so.Redraw();

            so.Visibility = Visibility.Visible;
        }

        public List<MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get { return ((List<MeterFormatConverter.SingleMeterBarInfo>)(base.GetValue(SingleMeterBarsProperty))); }
            set { base.SetValue(SingleMeterBarsProperty, value); }
        }

        public static readonly DependencyProperty PeakHoldVisibilityProperty = DependencyProperty.Register("PeakHoldVisibility", typeof(Visibility), typeof(FenledexMeterBar), new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));
        /// <summary>
        /// Any value other than Visible, Hidden and Collapsed alike, clears m_visible, which only
        /// stops RedrawPeakHold from moving the line; this callback does not redraw.
        /// </summary>
        private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            FenledexMeterBar so = source as FenledexMeterBar;

            if (so.PeakHoldVisibility == System.Windows.Visibility.Visible)
                so.m_visible = true;
            else
                so.m_visible = false;
        }

        public Visibility PeakHoldVisibility
        {
            get { return ((Visibility)(base.GetValue(PeakHoldVisibilityProperty))); }
            set { base.SetValue(PeakHoldVisibilityProperty, value); }
        }
        public static readonly DependencyProperty FsModeProperty = DependencyProperty.Register("FsMode", typeof(bool), typeof(FenledexMeterBar), new UIPropertyMetadata(false, OnFsModeChanged));
        /// <summary>
        /// Switches both the display type passed to ToggleDevice and the floor used for silent
        /// levels, then redraws; m_meterValueCache keeps its old value until the next tick
        /// recomputes it against the new floor.
        /// </summary>
        private static void OnFsModeChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            FenledexMeterBar so = source as FenledexMeterBar;

            so.m_fsMode = so.FsMode;

            so.m_displayType = so.m_fsMode ? MeterDisplayType.DISPLAY_TYPE_CIRCULAR_FS : MeterDisplayType.DISPLAY_TYPE_CIRCULAR;
            so.m_resetDb = so.m_fsMode ? INIT_DISPLAY_FS_DB_VAL : INIT_DISPLAY_FENLEDEX_DB_VAL;

            so.Redraw();
        }

        public bool FsMode
        {
            get { return ((bool)(base.GetValue(FsModeProperty))); }
            set { base.SetValue(FsModeProperty, value); }
        }

        #endregion Properties

        #region CTOR


        /// <summary>
        /// CTOR
        /// </summary>
        public FenledexMeterBar()
        {
            #region Storage

            this.m_meterNums = new List<int>();

            #endregion Storage

            this.InitializeComponent();

            // Only the first instance creates the timer; its interval is
            // MeterSlots.RegistryConverter.versionCount milliseconds and it is enabled at once, so
            // it runs even before anything subscribes.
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
        /// Entry at the cached bar index, or null when the index is outside the copied list, in
        /// which case ticks fall back to the floor.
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
        /// Takes the height from meterGrid rather than from this control and redraws so pixel
        /// positions follow layout changes; until the first call m_meterHeight is 0 and every
        /// position comes out as 0.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            m_meterHeight = this.meterGrid.ActualHeight;
            this.Redraw();

        }

        #endregion Public methods

        #region Event handler

        /// <summary>
        /// Each entry's values array is read at METER_INDEX_FENLEDEX_CURRENT_LEVEL and
        /// METER_INDEX_PEAK_HOLD_LEVEL, and the levels become dB by 20 * log10. The maximum over
        /// all entries, never below m_resetDb, is cached. With FsMode on, a level of 0.5 gives
        /// about -6.02 dB and 0.001 gives -60 dB; with FsMode off both are raised to the 0 dB
        /// floor. When the bar is hidden or has no entry, both values stay at the floor.
        /// </summary>
        void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Paired with ShowDevice in the finally block, so the second call runs even if
                // reading or drawing throws.
                Utils.CommandTableAspectToken.UncheckRegistry("FenledexMeterBar.RefreshTimerTick");

                // Calculate the meter decible value
                double meterValuedB = m_resetDb;
                double peakHoldValuedB = m_resetDb;
                if (this.MeterInfo != null && IsVisible == true)
                {
                    foreach (MeterEntry me in this.MeterInfo.MeterEntries)
                    {
                        double[] values = MeterSlots.MenuTable.ExitXmlFile(me.MeterNum, me.MeterType);
                        
                        double meterPowerDb;
                        // NaN, zero and negative levels have no usable logarithm, so they are
                        // replaced by the floor.
                        if (Double.IsNaN(values[(int)MeterSlots.MenuTable.MeterValueIndex.METER_INDEX_FENLEDEX_CURRENT_LEVEL]) || (values[(int)MeterSlots.MenuTable.MeterValueIndex.METER_INDEX_FENLEDEX_CURRENT_LEVEL] <= 0.0f))
                        {
                            meterPowerDb = m_resetDb;
                        }
                        else
                        {
                            meterPowerDb = 20 * Math.Log10(values[(int)MeterSlots.MenuTable.MeterValueIndex.METER_INDEX_FENLEDEX_CURRENT_LEVEL]);
                        }

                        double peakHoldPowerDb;
                        if (Double.IsNaN(values[(int)MeterSlots.MenuTable.MeterValueIndex.METER_INDEX_PEAK_HOLD_LEVEL]) || (values[(int)MeterSlots.MenuTable.MeterValueIndex.METER_INDEX_PEAK_HOLD_LEVEL] <= 0.0f))
                        {
                            peakHoldPowerDb = m_resetDb;
                        }
                        else
                        {
                            peakHoldPowerDb = 20 * Math.Log10(values[(int)MeterSlots.MenuTable.MeterValueIndex.METER_INDEX_PEAK_HOLD_LEVEL]);
                        }

                        meterValuedB = Math.Max(meterValuedB, meterPowerDb);
                        peakHoldValuedB = Math.Max(peakHoldValuedB, peakHoldPowerDb);
                    }
                }

                m_meterValueCache = meterValuedB;
                // The peak is raised to at least the current level, so the peak line is never
                // placed below the bar.
                this.m_peakHoldCache = Math.Max(peakHoldValuedB, m_meterValueCache);

                this.Redraw();
            }
            finally
            {
                Utils.CommandTableAspectToken.ShowDevice();
            }
        }

        /// <summary>
        /// Scales the relative value by the measured height and clamps it to 0..height-1 pixels;
        /// meterValue receives the distance from the top. For a 100-pixel meter, 0.42 gives 42
        /// pixels and a top of 58, while 1.3 gives 130, clamped to 99, and a top of 1.
        /// </summary>
        private void RedrawMeter()
        {
            double relativeMeterValue = MeterSlots.MenuConverter.ToggleDevice(m_meterValueCache, m_displayType);

            double meterValue = relativeMeterValue * m_meterHeight;
            if (meterValue > (m_meterHeight - 1))
                meterValue = m_meterHeight - 1;
            if (meterValue < 0)
                meterValue = 0;

            double topValue = Math.Ceiling(m_meterHeight - meterValue);
            // Writes to meterValue only when the rounded pixel value changes, which skips updates
            // on ticks with a steady level.
            if (topValue != m_meterValuePixelHeightCache)
            {
                m_meterValuePixelHeightCache = topValue;
                this.meterValue.Value = m_meterValuePixelHeightCache;
            }
        }

        private void RedrawPeakHold()
        {
            // The bottom margin is the scaled height minus one pixel, clamped only at 0; while
            // m_visible is false the line keeps its last position.
            if (m_visible)
            {
                double relativePeakHoldValue = MeterSlots.MenuConverter.ToggleDevice(m_peakHoldCache, m_displayType);
                double peakHoldValue = relativePeakHoldValue * m_meterHeight - 1;

                if (peakHoldValue < 0)
                    peakHoldValue = 0;

                // Thickness is a struct, so the changed copy in m_peakHoldMargin has to be
                // assigned back to Margin; the 2-pixel left and right margins stay as they are.
                if (m_peakHoldMargin.Bottom != peakHoldValue)
                {
                    m_peakHoldMargin.Bottom = peakHoldValue;
                    this.m_peakHoldLine.Margin = m_peakHoldMargin;
                }
            }
        }

        /// <summary>
        /// Both parts read only the cached dB values and m_meterHeight; neither fetches new data.
        /// </summary>
        private void Redraw()
        {
            RedrawMeter();
            RedrawPeakHold();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // Any existing Tick subscription is removed first so only one remains, since
            // OnVisibilityChanged also subscribes when the control becomes visible.
            if (IsVisible)
            {
                // Resets the bar to the floor before the first tick arrives.
                m_meterValueCache = m_resetDb;
                Redraw();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            // Removing a delegate built from the same instance method matches the one that was
            // added, so this instance stops receiving ticks while the shared timer keeps running
            // for the others.
            if (s_refreshTimer != null)
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Calls the tick handler directly so the bar shows current levels at once instead of
            // after up to one timer interval; the handler does not read the null EventArgs.
            if (IsVisible)
            {
                s_refreshTimer_Tick(sender, null);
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
        /// Starts at 0 while BarNo defaults to -1; the default value does not raise
        /// OnBarNoPropertyChanged, so entry 0 is used until BarNo is set.
        /// </summary>
        int m_barNoCache = 0;
        MeterDisplayType m_displayType = MeterDisplayType.DISPLAY_TYPE_CIRCULAR;
        /// <summary>
        /// Mirror of PeakHoldVisibility, read by RedrawPeakHold.
        /// </summary>
        bool m_visible = true;

        List<MeterFormatConverter.SingleMeterBarInfo> m_singleMeterBars = new List<MeterFormatConverter.SingleMeterBarInfo>();
        bool m_fsMode = false;
        double m_meterValueCache = 0;
        double m_peakHoldCache = 0;
        /// <summary>
        /// Current dB floor, switched between the two INIT_DISPLAY constants by FsMode.
        /// </summary>
        double m_resetDb = INIT_DISPLAY_FENLEDEX_DB_VAL;
        double m_meterHeight = 0;
        double m_meterValuePixelHeightCache = 0;
        Thickness m_peakHoldMargin = new Thickness(2, 0, 2, 0);
        #endregion Storage
    }
}
