/*
 * A bidirectional meter that shares one static dispatcher timer among all instances of this class.
 * On each tick it reads the raw value of every entry in the selected bar and converts it to dB,
 * keeping the reading farthest from 0 dB. Update fills half of the grid's height: a positive level
 * uncovers the upper half, a negative level the lower half, and exactly 0 dB covers both. Changing
 * BarNo or SingleMeterBars to a valid selection resets the level to 0 dB and shows the control,
 * and load, unload and visibility changes attach or detach the tick handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.WpfCustomControls;

// ReSharper disable InconsistentNaming

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for the bidirectional meter bar: positive levels fill the upper half, negative levels the lower half
    /// </summary>
    partial class DockingPaneAttributeSymbolSite : MeterBarControl
    {
        public DockingPaneAttributeSymbolSite()
        {
            InitializeComponent();
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs);
                s_refreshTimer.IsEnabled = true;
            }
        }

        /// <summary>
        /// This is the dependency property for the BarNo
        /// </summary>
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register("BarNo", typeof(int), typeof(DockingPaneAttributeSymbolSite),
                new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        private int m_barNo;

        /// <summary>
        /// Unlike the peak-hold bar, a valid new index here also resets and shows the control. An
        /// invalid index leaves the visibility as it is.
        /// </summary>
        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var s = (DockingPaneAttributeSymbolSite)source;
            s.m_barNo = s.BarNo;
            if (s.m_barNo >= 0 && s.m_barNo < s.m_singleMeterBars.Count)
            {
                s.m_rawValDb = INIT_DISPLAY_DB_VAL;
                s.Update();
                s.Visibility = Visibility.Visible;
            }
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
                typeof(DockingPaneAttributeSymbolSite), new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        private readonly List<MeterFormatConverter.SingleMeterBarInfo> m_singleMeterBars = new List<MeterFormatConverter.SingleMeterBarInfo>();
        private static DispatcherTimer s_refreshTimer = null;

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            // The search starts from 0 dB, so NaN or non-positive readings, which also map to 0
            // dB, never replace it.
            double dbFs = INIT_DISPLAY_DB_VAL;
            if (MeterInfo != null && IsVisible)
            {
                foreach (MeterEntry me in MeterInfo.MeterEntries)
                {
                    double rawMeterValue = MeterSlots.GetRawMeterValue(me);
                    double v = double.IsNaN(rawMeterValue) || rawMeterValue <= 0.0 ? INIT_DISPLAY_DB_VAL : 20.0 * Math.Log10(rawMeterValue);
                     // the level may differ for each channel: keep the one farthest from 0 dB
                     if (Math.Abs(dbFs) < Math.Abs(v))
                        dbFs = v;
                }
            }

            m_rawValDb = dbFs;

            Update();
        }

        private MeterFormatConverter.SingleMeterBarInfo MeterInfo =>
            m_barNo < 0 || m_barNo >= m_singleMeterBars.Count ? null : m_singleMeterBars[m_barNo];

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            var s = (DockingPaneAttributeSymbolSite)source;
            s.m_singleMeterBars.Clear();
            if (s.SingleMeterBars == null)
            {
                // if no bars, bars not visible either.
                s.Visibility = Visibility.Collapsed;
                return;
            }

            // The items are copied so MeterInfo indexes the control's own list; an early return
            // above leaves that list empty.
            s.m_singleMeterBars.AddRange(s.SingleMeterBars.ToArray());
            if (s.m_barNo < 0 || s.m_barNo >= s.m_singleMeterBars.Count)
            {
                // if invalid bar no, bars not visible either.
                s.Visibility = Visibility.Collapsed;
                return;
            }

            s.m_rawValDb = INIT_DISPLAY_DB_VAL;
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

        /// <summary>
        /// 0 dB is the rest position, where both halves are fully covered.
        /// </summary>
        private const double INIT_DISPLAY_DB_VAL = 0.0;

        /// <summary>
        /// The display type passed to GetMeterFill, which converts a dB level to a fill fraction.
        /// </summary>
        private MeterDisplayType m_displayType = MeterDisplayType.MeterBidirectional;
        private double m_rawValDb = INIT_DISPLAY_DB_VAL;

        private double m_upperMaskHeight;
        private double m_lowerMaskHeight;
        private bool m_ledsChanged = false; // leds need to be refreshed

        private double m_meterHeight = 0.0;
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Each direction gets half of the grid's height.
            m_meterHeight = meterGrid.ActualHeight/2;
            Update();
        }

        private double m_sigAmpPixels = 0.0;
        private double m_sigAmpPixelsAdjusted = 0.0;
        private void Update()
        {
            m_sigAmpPixels = MeterTableScale.GetMeterFill(m_rawValDb, m_displayType);
            // Example: a height of 100 and a fill of 0.3 give 30 lit pixels and a covered height
            // of 70. For a positive level the upper mask becomes 70 and the lower mask stays at
            // 100.
            m_sigAmpPixelsAdjusted = m_sigAmpPixels * m_meterHeight;
            if (m_sigAmpPixelsAdjusted > m_meterHeight)
                m_sigAmpPixelsAdjusted = m_meterHeight;
            if (m_sigAmpPixelsAdjusted < 0.0)
                m_sigAmpPixelsAdjusted = 0.0;
            double avail = Math.Ceiling(m_meterHeight - m_sigAmpPixelsAdjusted);
            // Exactly 0 dB marks both masks as changed on every call, even if they already cover
            // both halves fully.
            if (m_rawValDb == 0.0d)
            {
                // reset the leds
                m_upperMaskHeight = m_lowerMaskHeight = m_meterHeight; 
                m_ledsChanged = true; // leds need to be refreshed
            }
            else if (m_rawValDb > 0.0 && avail != m_upperMaskHeight)
            {
                m_upperMaskHeight = avail;
                m_lowerMaskHeight = m_meterHeight;
                m_ledsChanged = true; // leds need to be refreshed
            }
            else if (m_rawValDb < 0.0 && avail != m_lowerMaskHeight)
            {
                m_upperMaskHeight = m_meterHeight;
                m_lowerMaskHeight = avail;
                m_ledsChanged = true; // leds need to be refreshed
            }

            // The masks are written only when a branch has marked them changed, and the flag is
            // then cleared for the next call.
            if (m_ledsChanged) {
                upperMask.Value = m_upperMaskHeight;
                lowerMask.Value = m_lowerMaskHeight;
                m_ledsChanged = false;
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                m_rawValDb = INIT_DISPLAY_DB_VAL;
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
                // On becoming visible the level resets to 0 dB instead of running a tick at once,
                // so the bar stays at rest until the next timer tick.
                m_rawValDb = INIT_DISPLAY_DB_VAL;
                Update();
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
