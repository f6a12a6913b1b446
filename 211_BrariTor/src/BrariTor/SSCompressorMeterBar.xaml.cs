using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.NetworkTypes;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace BrariTor
{
    /// <summary>
    /// A compressor meter that is a bar which shows gain reduction for a stereo sidechain signal.
    /// </summary>
    internal partial class StoreCollectionPaneSite : UserControl
    {
        private const double INIT_DISPLAY_DB_VAL = 0.0;

        #region Private Members
        /// <summary>
        /// One timer is shared by every instance; each visible instance adds its own Tick handler,
        /// so all bars refresh on the same beat.
        /// </summary>
        private static System.Windows.Threading.DispatcherTimer s_refreshTimer = null;
        private List<SingleMeterBarInfo> m_meterBars = new List<SingleMeterBarInfo>();
        private List<int> m_meterNums;
        private int m_barNo;
        private double m_displayDbVal;
        private double m_clipValue;
        private long m_lastUpdateTicks;
        private bool m_largeScale;
        private double m_barWidth;
        private PRIRORA.MeterSlotsLib.MeterDisplayType m_displayType = PRIRORA.MeterSlotsLib.MeterDisplayType.InputGainReduction;
        #endregion

        #region Dependency properties (to be bound to slot meters)
        // Need a meter to display
        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register(
            "BarNo",
            typeof(int),
            typeof(StoreCollectionPaneSite),
            new UIPropertyMetadata(-1, new PropertyChangedCallback(OnBarNoPropertyChanged)));

        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register(
                "SingleMeterBars",
                typeof(List<SingleMeterBarInfo>),
                typeof(StoreCollectionPaneSite),
                new PropertyMetadata(
                    new PropertyChangedCallback(OnSingleMeterBarsPropertyChanged)));

        // Whether displaying small or large meter
        public static readonly DependencyProperty LargeScaleProperty =
            DependencyProperty.Register(
                "LargeScale",
                typeof(bool),
                typeof(StoreCollectionPaneSite),
                new UIPropertyMetadata(false, new PropertyChangedCallback(OnLargeScaleChanged)));
        #endregion

        #region Constructors
        public StoreCollectionPaneSite()
        {
            m_meterNums = new List<int>();
            InitializeComponent();
            // Only the first instance creates the shared timer; later instances reuse it, so its
            // interval is fixed by whichever constructor runs first.
            if (s_refreshTimer == null)
            {
                // To update the display regularly
                s_refreshTimer = new System.Windows.Threading.DispatcherTimer(
                System.Windows.Threading.DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(TeltanexContext.firstTimer);
                s_refreshTimer.IsEnabled = true;
            }
        }
        #endregion

        #region Properties

        #region General properties
        /// <summary>
        /// The meter information of the bar selected by BarNo.
        /// </summary>
        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                // An out-of-range or unset BarNo (default -1) yields null, which the tick handler
                // treats as nothing to show.
                if (m_barNo >= 0 && m_barNo < m_meterBars.Count)
                {
                    return m_meterBars[m_barNo];
                }
                return null;
            }
        }

        #endregion

        #region Dependency property wrappers
        private static void OnBarNoPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            StoreCollectionPaneSite noProperty = source as StoreCollectionPaneSite;
            // m_barNo mirrors the property so the MeterInfo getter avoids a dependency property
            // lookup on every tick. Once SingleMeterBars is set, changing BarNo also rebuilds
            // m_meterNums and visibility.
            noProperty.m_barNo = noProperty.BarNo;
            if (noProperty.SingleMeterBars != null)
            {
                OnSingleMeterBarsPropertyChanged(source, e);
            }
        }
        public int BarNo
        {
            get
            {
                return (int)GetValue(BarNoProperty);
            }
            set
            {
                SetValue(BarNoProperty, value);
            }
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            StoreCollectionPaneSite changedProperty = source as StoreCollectionPaneSite;
            // The local list is cleared first so a null or out-of-range update leaves no stale
            // bars behind.
            changedProperty.m_meterBars.Clear();
            if (changedProperty.SingleMeterBars == null)
            {
                changedProperty.Visibility = Visibility.Collapsed;
                return;
            }
            // The entries are copied, so later changes to the bound list are not seen until the
            // property is set again.
            changedProperty.m_meterBars.AddRange(changedProperty.SingleMeterBars.ToArray());
            if (changedProperty.m_barNo < 0 || changedProperty.m_barNo >= changedProperty.m_meterBars.Count)
            {
                changedProperty.Visibility = Visibility.Collapsed;
                return;
            }
            // Zero forces the next UpdateBar to write the rectangle even if the clip value is
            // unchanged.
            changedProperty.m_lastUpdateTicks = 0;
            // Identify bar we are showing
            if (changedProperty.MeterInfo != null)
            {
                changedProperty.m_meterNums.Clear();
                foreach (MeterEntry iter in changedProperty.MeterInfo.MeterEntries)
                {
                    changedProperty.m_meterNums.Add(iter.MeterNum);
                }
            }
            changedProperty.m_displayDbVal = INIT_DISPLAY_DB_VAL;
            changedProperty.UpdateBar();
            changedProperty.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Meters over which this Bar is stacked and aggregate.
        /// </summary>
        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get
            {
                return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty);
            }
            set
            {
                SetValue(SingleMeterBarsProperty, value);
            }
        }

        private static void OnLargeScaleChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            StoreCollectionPaneSite storePane = source as StoreCollectionPaneSite;
            storePane.m_largeScale = storePane.LargeScale;
            // Large meters use peak metering scaling and small ones use input gain reduction; the
            // bar is redrawn at once so the new scaling shows without waiting for a tick.
            storePane.m_displayType = storePane.m_largeScale ? PRIRORA.MeterSlotsLib.MeterDisplayType.PeakMetering : PRIRORA.MeterSlotsLib.MeterDisplayType.InputGainReduction;
            storePane.UpdateBar();
        }
        /// <summary>
        /// Whether large or small meter.
        /// </summary>
        public bool LargeScale
        {
            get
            {
                return (bool)GetValue(LargeScaleProperty);
            }
            set
            {
                SetValue(LargeScaleProperty, value);
            }
        }
        #endregion
        #endregion

        #region Event overrides

        /// <summary>
        /// Updates the bar reading based on the control's new size.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The bar width is cached here because UpdateBar runs on every tick and converts a
            // proportion into pixels of this width.
            m_barWidth = meterGrid.ActualWidth;
            UpdateBar();
        }

        /// <summary>
        /// Handles a timer tick by fetching the log value from the SlotMeter and pushing it to the DisplayMeter.
        /// </summary>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                ControlProviderPaneSite.CloseConfig("SSCompressorMeterBar.RefreshTimerTick");
                // Get the log-value of each slot and set
                double next = 0.0;	// Max compressor reduction out of all meters

                // Only update if it's showing
                if (MeterInfo != null && IsVisible)
                {

                    foreach (MeterEntry entry in MeterInfo.MeterEntries)
                    {
                        double slotValue = AddinLayout.AttachAssistant(entry.MeterNum, entry.MeterType);
                        double slotValDb;
                        // NaN, zero and negative readings have no logarithm and count as 0 dB,
                        // meaning no reduction.
                        if (Double.IsNaN(slotValue) || slotValue <= 0.0)
                        {
                            slotValDb = 0.0;
                        }
                        else
                        {
                            // For example, a reading of 0.5 gives 20 * log10(0.5), about -6.02 dB.
                            slotValDb = 20.0 * Math.Log10(slotValue); // To get dB from voltage
                        }
                        // No much point taking average, there return the largest reduction, which is smallest
                        next = Math.Min(next, slotValDb);
                    }
                }
                m_displayDbVal = next;
                UpdateBar();
            }
            finally
            {
                // Paired with CloseConfig above and run in finally, so it is reached even if
                // reading a meter throws.
                ControlProviderPaneSite.DisableNode();
            }
        }

        /// <summary>
        /// Converts the compressor value into a rect width and adjusts the rectangle cropping to match.
        /// </summary>
        private void UpdateBar()
        {
            // Get the bar value (there's no range on a compressor gain reduction), which is then able to be
            // converted into pixels of the rectangle and re-applied to the rectangle clip.
            double barValue = ComponentProvider.IncreasePane(m_displayDbVal, m_displayType);
            double contentFrame = barValue * m_barWidth;

            // Clamp to the rectangle bounds 0 <= l < width.
            contentFrame = Math.Min(contentFrame, m_barWidth - 1.0);
            contentFrame = Math.Max(contentFrame, 0.0);

            // Same as clip rect units (distance from beneath)
            double next = Math.Ceiling(m_barWidth - contentFrame);

            bool signalLockout = false;
            if (next != m_clipValue)
            {
                m_clipValue = next;
                signalLockout = true;
            }

            // The rectangle is written when the clip changes, or at least every 0.2 s of Stopwatch
            // time even if unchanged.
            if (signalLockout
                || Stopwatch.GetTimestamp() - m_lastUpdateTicks > Stopwatch.Frequency * 0.2)
            {
                m_lastUpdateTicks = Stopwatch.GetTimestamp();
                barRectangle.Value = m_clipValue;
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// When loaded and visible, shows 0dB and starts listening to the refresh timer.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                m_displayDbVal = 0.0;
                UpdateBar();
                if (s_refreshTimer != null)
                {
                    // Only subscribes when loaded while visible; OnVisibilityChanged can also
                    // subscribe, so both may add a handler, and each added handler runs once per
                    // tick.
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
        }
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Unsubscribing removes one matching handler; if no handler is attached this does
                // nothing.
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
            }
        }

        /// <summary>
        /// Starts or stops listening to the refresh timer as the control is shown or hidden.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                m_displayDbVal = 0.0;
                UpdateBar();
                if (s_refreshTimer != null)
                {
                    // Each time the control becomes visible another handler is added; hiding it
                    // removes one.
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
