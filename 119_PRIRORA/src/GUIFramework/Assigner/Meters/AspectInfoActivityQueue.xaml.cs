/*
 * Drives one meter bar whose level is shown by two mask values on either side of a midline, one
 * for positive decibels and one for negative. All instances share one static dispatcher timer,
 * created by the first constructor. Each instance hooks its tick handler when loaded or shown, and
 * unhooks it when unloaded or hidden. On each tick the handler reads the raw values of the bar's
 * entries and keeps the decibel value with the largest magnitude. DoUpdate then turns that value
 * into mask heights. BarNo picks which item of SingleMeterBars this bar shows, and the bar
 * collapses when the list is null or the index is out of range.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using SingleMeterBarInfo = PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for BidirectionalMeterBar.xaml
    /// </summary>

    internal partial class AspectInfoActivityQueue
    {
        /// <summary>
        /// Copy of the BarNo dependency property, so MeterInfo can index m_params without calling
        /// GetValue.
        /// </summary>
        private int m_barNo;
        private const double INIT_DISPLAY_DB_VAL = 0.0;
        private double m_curDb = INIT_DISPLAY_DB_VAL;
        private double m_curFill = 0.0;
        private double m_curHeight = 0.0;
        private double m_botHeight = 0.0;
        private double m_topHeight = 0.0;
        private bool m_resetHeights = false;
        /// <summary>
        /// Half of barGrid's height, set on render size changes. It stays 0 until the first layout,
        /// so every computed height is 0 before then.
        /// </summary>
        private double m_halfHeight = 0.0;
        private MeterDisplayType m_meterType = MeterDisplayType.kCounterDecibelsVu;
        /// <summary>
        /// Private copy of SingleMeterBars, rebuilt each time that property changes.
        /// </summary>
        private List<SingleMeterBarInfo> m_params = new List<SingleMeterBarInfo>();
        /// <summary>
        /// Static, so every bar refreshes on the same ticks at MeterSettings.MeterUpdateMs.
        /// </summary>
        private static DispatcherTimer s_refreshTimer = null;
        public AspectInfoActivityQueue()
        {
            InitializeComponent();

            // Only the first instance creates and starts the timer; later instances reuse it.
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = System.TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs);
                s_refreshTimer.IsEnabled = true;
            }
        }

        #region Properties
        /// <summary>
        /// The default of -1 is outside any list, so a bar with no BarNo is collapsed.
        /// </summary>
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register("BarNo", typeof(int), typeof(AspectInfoActivityQueue),
                new UIPropertyMetadata(-1, OnBarNoPropertyChanged));
        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>), typeof(AspectInfoActivityQueue), 
                new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                // Returns null for a negative index or one past the end, so callers can skip their
                // work.
                if (m_barNo >= 0 && m_barNo < m_params.Count)
                    return m_params[m_barNo];
                return null;
            }
        }
        #endregion

        #region DependencyProperty Callbacks
        private static void OnBarNoPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            AspectInfoActivityQueue c = (AspectInfoActivityQueue)source;
            // Only the index is stored here. Visibility is recomputed only when SingleMeterBars
            // changes, using whatever BarNo holds at that moment.
            c.m_barNo = c.BarNo;
        }

        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            AspectInfoActivityQueue c = (AspectInfoActivityQueue)source;
            // Cleared first, so a null or out-of-range case leaves no stale entries behind.
            c.m_params.Clear();
            if (c.SingleMeterBars == null)
            {
                c.Visibility = Visibility.Collapsed;
                return;
            }
            // Copies the items, so later adds or removes on the bound list are not seen until the
            // property is set again.
            c.m_params.AddRange(c.SingleMeterBars.ToArray());

            if (c.m_barNo < 0 || c.m_barNo >= c.m_params.Count)
            {
                c.Visibility = Visibility.Collapsed;
                return;
            }
            // Starts from 0 dB, which puts both masks at the half height.
            c.m_curDb = INIT_DISPLAY_DB_VAL;
            c.DoUpdate();
            c.Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        #endregion

        #region User Events
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            m_halfHeight = barGrid.ActualHeight / 2;
            DoUpdate();
        }
        #endregion

        #region Internal Helpers

        /// <summary>
        /// Raw values of 0.1 and 1.5 give -20 dB and about +3.5 dB; -20 has the larger magnitude,
        /// so it wins. Because the comparison is strict, a tie keeps the earlier entry. With no bar
        /// info, or when the bar is hidden, m_curDb falls back to 0.
        /// </summary>
        private void s_refreshTimer_Tick(object sender, System.EventArgs e)
        {
            double maxEntry = 0;
            if (MeterInfo != null && IsVisible)
            {
                foreach (var entry in MeterInfo.MeterEntries)
                {
                    double dVal = MeterSlots.GetRawMeterValue(entry);
                    double targetEntry;
                    // A zero, negative or NaN reading counts as 0 dB, so Log10 never yields
                    // negative infinity or NaN here.
                    if (double.IsNaN(dVal) || dVal <= 0.0)
                        targetEntry = 0.0;
                    else
                        targetEntry = 20 * Math.Log10(dVal);

                    if (Math.Abs(maxEntry) < Math.Abs(targetEntry))
                        maxEntry = targetEntry;
                }
            }
            m_curDb = maxEntry;
            DoUpdate();
        }

        private void DoUpdate()
        {
            m_curFill = MeterTableScale.GetMeterFill(m_curDb, m_meterType);

            // The fill from MeterTableScale is scaled by the half height and clamped to the range
            // 0 to m_halfHeight.
            m_curHeight = m_curFill * m_halfHeight;
            if (m_curHeight > m_halfHeight)
                m_curHeight = m_halfHeight;
            if (m_curHeight < 0)
                m_curHeight = 0;

            // Unfilled part of the half, rounded up. For example, a half of 50 and a fill of 0.3
            // give a height of 15, so the result is 35.
            double intDispVal = Math.Ceiling((m_halfHeight - m_curHeight));

            // Exactly 0 dB puts both masks at the half height.
            if (m_curDb == 0.0)
            {
                m_botHeight = m_halfHeight;
                m_topHeight = m_halfHeight;
                m_resetHeights = true;
            }
            else
            {
                // A positive level moves only the bottom value and a negative level only the top;
                // the other value stays at the half height. The masks are written only when the
                // value differs from the one already applied.
                bool isPositive = m_curDb > 0.0;
                if (isPositive && intDispVal != m_botHeight)
                {
                    m_botHeight = intDispVal;
                    m_topHeight = m_halfHeight;
                    m_resetHeights = true;
                }
                else if (!isPositive && intDispVal != m_topHeight)
                {
                    m_botHeight = m_halfHeight;
                    m_topHeight = intDispVal;
                    m_resetHeights = true;
                }
            }

            if (m_resetHeights)
            {
                positiveMask.Value = m_botHeight;
                negativeMask.Value = m_topHeight;
                m_resetHeights = false; // we did it so reset the flag
            }
        }
        #endregion

        #region Events
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // The bar hooks the timer only if it is visible at load; a hidden bar is hooked later
            // by OnVisibilityChanged.
            if (IsVisible)
            {
                m_curDb = INIT_DISPLAY_DB_VAL;
                DoUpdate();

                if (s_refreshTimer != null)
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            // Unhooking stops ticks from reaching this instance, while the shared timer keeps
            // running for the others.
            if (s_refreshTimer != null)
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Showing the bar resets it to 0 dB and hooks the timer; hiding it unhooks the timer,
            // so hidden bars do no tick work.
            if (IsVisible)
            {
                m_curDb = INIT_DISPLAY_DB_VAL;
                DoUpdate();

                if (s_refreshTimer != null)
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
            else if (s_refreshTimer != null)
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
        }
        #endregion
    }
}
