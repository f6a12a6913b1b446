/*
 * Drives one overview level bar from a list of meter slots, picking the slot by index. Changes to
 * BarNo and to SingleMeterBars both run the list handler, which copies the list, checks the index
 * and hides or shows the control. A static DispatcherTimer, created by the first instance, calls
 * the tick handler of every subscribed bar; that handler turns the entries' cached aspects into
 * decibels and keeps the largest magnitude. SetDisplay maps this value onto half the control's
 * height and writes the top and bottom lengths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.WpfCustomControls;

namespace GUIFramework.Assigner.Meters
{
    internal partial class OverviewMeterBar : MeterBarControl
    {
        /// <summary>
        /// Zero decibels is the neutral reading: SetDisplay draws both halves at full length, and
        /// loading, showing and list changes reset to it.
        /// </summary>
        private const double INIT_DISPLAY_DB_VAL = 0.0;

        private int m_barNo;
        private double m_currMaxDBVal;
        private double m_currMeterLength;
        private double m_currMeterTopLength;
        private double m_topMeterLength;
        private double m_bottomMeterLength;
        /// <summary>
        /// Set when either length changes; SetDisplay pushes values to m_top and m_bottom only then
        /// and clears the flag.
        /// </summary>
        private bool m_meterHasChanged;
        private double m_meterLength;
        /// <summary>
        /// Private copy of SingleMeterBars, refilled when the property or BarNo changes, so later
        /// edits to the bound list are not seen.
        /// </summary>
        private List<SingleMeterBarInfo> m_singleMeterBars = new List<SingleMeterBarInfo>();
        private MeterDisplayType m_meterDisplaySensitivity = MeterDisplayType.Bidirectional;

        public OverviewMeterBar()
        {
            InitializeComponent();

            // Only the first constructed bar creates the timer; later instances reuse it and only
            // add or remove their own Tick handler.
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterRefresh.IntervalMilliseconds);
                s_refreshTimer.IsEnabled = true;
            }
        }

        static DispatcherTimer s_refreshTimer = null;

        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register(
            "BarNo", typeof(int), typeof(OverviewMeterBar), new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        public static readonly DependencyProperty SingleMeterBarsProperty
            = DependencyProperty.Register("SingleMeterBars",
                                            typeof(List<SingleMeterBarInfo>),
                                            typeof(OverviewMeterBar),
                                            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        /// <summary>
        /// Returns the slot at m_barNo, or null when the index is outside the copied list, for
        /// example -1 or a value equal to Count.
        /// </summary>
        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (m_barNo >= 0 && m_barNo < m_singleMeterBars.Count)
                {
                    return m_singleMeterBars[m_barNo];
                }

                return null;
            }
        }

        private static void OnBarNoPropertyChanged(
            DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverviewMeterBar theOverviewMeterBar = (OverviewMeterBar)source;
            theOverviewMeterBar.m_barNo = theOverviewMeterBar.BarNo;
            // Re-checks the new index through the list handler when a list is already set;
            // otherwise the index waits until SingleMeterBars arrives.
            if (theOverviewMeterBar.SingleMeterBars != null)
            {
                OnSingleMeterBarsPropertyChanged(source, e);
            }
        }

        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }


        private static void OnSingleMeterBarsPropertyChanged(
            DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverviewMeterBar theOverviewMeterBar = (OverviewMeterBar)source;
            // Cleared first so that a null list leaves no old slots behind for MeterInfo.
            theOverviewMeterBar.m_singleMeterBars.Clear();

            if (theOverviewMeterBar.SingleMeterBars == null)
            {
                theOverviewMeterBar.Visibility = Visibility.Hidden;
                return;
            }

            // ToArray copies the elements, so the control works from a snapshot of the bound list.
            theOverviewMeterBar.m_singleMeterBars.AddRange(
            theOverviewMeterBar.SingleMeterBars.ToArray());

            if (theOverviewMeterBar.m_barNo < 0 ||
                theOverviewMeterBar.m_barNo >= theOverviewMeterBar.m_singleMeterBars.Count)
            {
                theOverviewMeterBar.Visibility = Visibility.Hidden;
                return;
            }

            theOverviewMeterBar.m_currMaxDBVal = OverviewMeterBar.INIT_DISPLAY_DB_VAL;
            theOverviewMeterBar.SetDisplay();

            theOverviewMeterBar.Visibility = Visibility.Visible;
        }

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

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Half the container height is the full length of each meter half; SetDisplay runs
            // again so the bar matches the new size.
            m_meterLength = m_children.ActualHeight / 2;
            SetDisplay();
        }

        void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double newDbVal = 0.0;

            // When the bar is hidden or has no valid slot, newDbVal stays 0, so the bar falls back
            // to the neutral reading.
            if (this.MeterInfo != null && this.IsVisible)
            {
                foreach (MeterEntry entry in this.MeterInfo.MeterEntries)
                {
                    double entryAspect = MeterDisplayDataCache.GetAspect(entry);

                    double entryDbVal;

                    // NaN and non-positive aspects have no logarithm, so they count as 0 dB.
                    if (Double.IsNaN(entryAspect) || entryAspect <= 0)
                    {
                        entryDbVal = 0.0;
                    }
                    else
                    {
                        // Amplitude ratio to decibels: an aspect of 2 gives about +6.02 dB, and
                        // 0.5 gives about -6.02 dB.
                        entryDbVal = 20 * Math.Log10(entryAspect);
                    }

                    // Keeps the entry furthest from 0 dB in either direction, so -6 dB beats +3
                    // dB; on equal magnitude the earlier entry wins.
                    if (Math.Abs(newDbVal) < Math.Abs(entryDbVal))
                    {
                        newDbVal = entryDbVal;
                    }
                }
            }

            m_currMaxDBVal = newDbVal;
            SetDisplay();
        }

        private void SetDisplay()
        {
            m_currMeterLength = MeterMath.DecibelsToMeterLength(m_currMaxDBVal, m_meterDisplaySensitivity);
            // The scaled result is clamped to the range 0 to m_meterLength, so the drawn length
            // never exceeds one half.
            m_currMeterTopLength = m_currMeterLength * m_meterLength;
            if (m_currMeterTopLength > m_meterLength)
            {
                m_currMeterTopLength = m_meterLength;
            }
            if (m_currMeterTopLength < 0)
            {
                m_currMeterTopLength = 0;
            }
            // Remaining length, rounded up: with m_meterLength 100 and a scaled top of 30.4, this
            // is ceil(69.6) = 70.
            double bottomMeterTopLength = Math.Ceiling(m_meterLength - m_currMeterTopLength);
            // At exactly 0 dB both halves reset to full length, and the flag is forced so the
            // values are always rewritten.
            if (m_currMaxDBVal == 0.0)
            {
                m_topMeterLength = m_meterLength;
                m_bottomMeterLength = m_meterLength;
                m_meterHasChanged = true;
            }
            else
            {
                // A positive value moves only the top length and a negative value only the bottom,
                // each written only when the rounded length differs.
                bool isGain = m_currMaxDBVal > 0;
                if (isGain && bottomMeterTopLength != m_topMeterLength)
                {
                    m_topMeterLength = bottomMeterTopLength;
                    m_bottomMeterLength = m_meterLength;
                    m_meterHasChanged = true;
                }
                else if (!isGain && bottomMeterTopLength != m_bottomMeterLength)
                {
                    m_topMeterLength = m_meterLength;
                    m_bottomMeterLength = bottomMeterTopLength;
                    m_meterHasChanged = true;
                }
            }
            if (m_meterHasChanged)
            {
                m_top.Value = m_topMeterLength;
                m_bottom.Value = m_bottomMeterLength;
                m_meterHasChanged = false;
            }
        }

        /// <summary>
        /// Subscribes only when the bar is visible at load; a bar that becomes visible later
        /// subscribes in OnVisibilityChanged.
        /// </summary>
        void OnLoad(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible)
            {
                m_currMaxDBVal = OverviewMeterBar.INIT_DISPLAY_DB_VAL;
                SetDisplay();

                // add timer
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
        }

        void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Removing a newly built delegate works because delegates for the same instance
                // and method compare equal.
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
            }
        }

        /// <summary>
        /// If visibility changes, need to set and/or stop refresh timer.
        /// </summary>
        void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Resets to 0 dB before subscribing, so the bar does not briefly show an old level.
            if (this.IsVisible)
            {
                m_currMaxDBVal = OverviewMeterBar.INIT_DISPLAY_DB_VAL;
                SetDisplay();

                // add timer
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
            else
            {
                // A hidden bar stops receiving ticks, while the shared timer itself keeps running.
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
                }
            }
        }
    }
}
