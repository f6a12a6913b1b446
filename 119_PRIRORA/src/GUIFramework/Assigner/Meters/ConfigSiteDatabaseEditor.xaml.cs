/*
 * Drives a two-sided bar meter for one entry of a list of meter bars, showing the strongest level
 * among that entry's meter sources on the CompressorA scale. A static DispatcherTimer is created
 * by the first instance and shared by all of them; each instance attaches its tick handler while
 * it is loaded and visible, and detaches it when unloaded or hidden. On each tick the raw linear
 * levels are turned into decibels, the one furthest from 0 dB is kept, and ColorizeMeter turns it
 * into mask positions. Positive levels move the dark mask and negative ones move the light mask,
 * each over half of the mask host's height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.MeterSlotsLib;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.NetworkTypes;


namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for ConfigSiteDatabaseEditor.xaml
    /// </summary>
    internal partial class ConfigSiteDatabaseEditor : MeterBarControl
    {
        const double INIT_DISPLAY_DB_VAL = 0.0;

        public ConfigSiteDatabaseEditor()
        {
            InitializeComponent();

            // Later instances reuse the existing static timer, so the interval is fixed by
            // whichever instance is constructed first, and the timer runs even when no instance
            // has a handler attached.
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSettings.METER_UPDATE_MS);
                s_refreshTimer.IsEnabled = true;
            }
        }

        static DispatcherTimer s_refreshTimer = null;


        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register("BarNo",
            typeof(int),
            typeof(ConfigSiteDatabaseEditor),
            new UIPropertyMetadata(-1, new PropertyChangedCallback(OnBarNoPropertyChanged)));

        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>), typeof(ConfigSiteDatabaseEditor),
            new PropertyMetadata(new PropertyChangedCallback(OnSingleMeterBarsPropertyChanged)));


        private List<SingleMeterBarInfo> _singleMeterBars = new List<SingleMeterBarInfo>();
        /// <summary>
        /// Null whenever bar_no is negative or past the end of the copied list, which makes the
        /// tick read no entries and drive the meter back to 0 dB.
        /// </summary>
        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                return (bar_no >= 0 && bar_no < _singleMeterBars.Count) ? _singleMeterBars[bar_no] : null;
            }
        }

        private int bar_no = -1;

        /// <summary>
        /// Only mirrors the index into a field; visibility is decided when SingleMeterBars changes,
        /// so BarNo must already hold the wanted index at that moment.
        /// </summary>
        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ConfigSiteDatabaseEditor bar = (ConfigSiteDatabaseEditor)source;
            bar.bar_no = bar.BarNo;
        }

        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }


        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ConfigSiteDatabaseEditor bar = (ConfigSiteDatabaseEditor)source;

            // The private list is cleared first, so a null or out-of-range update leaves MeterInfo
            // returning null rather than a stale entry.
            bar._singleMeterBars.Clear();

            if (bar.SingleMeterBars == null)
            {
                bar.Visibility = Visibility.Hidden;
                return;
            }

            // A snapshot copy, so later adds or removes on the bound list are not seen until the
            // property is set again.
            bar._singleMeterBars.AddRange(bar.SingleMeterBars.ToArray());

            if (bar.bar_no < 0 || bar.bar_no >= bar._singleMeterBars.Count)
            {
                bar.Visibility = Visibility.Hidden;
                return;
            }

            // Resets the display to 0 dB, which ColorizeMeter treats as "clear both masks".
            bar.m_peak_deflection = 0;
            bar.ColorizeMeter();
            bar.Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Half the host height because the dark and light masks each travel over one half of
            // it.
            m_full_mask_travel = m_mask_host.ActualHeight / 2;
            ColorizeMeter();
        }

        double m_peak_deflection = 0;
    
        /// <summary>
        /// Keeps the level with the largest magnitude, sign included; for raw values 0.5 (about
        /// -6.0 dB) and 1.5 (about +3.5 dB) the result is -6.0 dB, because its magnitude is larger.
        /// </summary>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double new_level_db = 0.0;

            if (MeterInfo != null && IsVisible)
            {
                foreach (MeterEntry entry in MeterInfo.MeterEntries)
                {
                    double fLevel = MeterSlots.GetRawMeterValue(entry);
                    // NaN, zero and negative raw values map to 0 dB, the neutral centre, since
                    // Log10 is undefined for them.
                    double res = Double.IsNaN(fLevel) || fLevel <= 0.0 ? 0.0 : 20.0 * Math.Log10(fLevel);
                    if (Math.Abs(new_level_db) < Math.Abs(res))
                        new_level_db = res;
                }
            }

            m_peak_deflection = new_level_db;
            ColorizeMeter();
        }

        double peak_level_full_scale_pixels = 0;
        double prev_mask_thresh = 0;
        double prev_mask_value = 0;
        bool redraw_mask = false;

        double m_full_mask_travel = 0;
        private MeterDisplayType type = MeterDisplayType.CompressorA;

        /// <summary>
        /// Turns m_peak_deflection into a scale fraction, clamps the pixel length to 0 through
        /// m_full_mask_travel, and writes the mask values only when they change; with a travel of
        /// 50 and a fill of 0.3 the covered length is 15 and the mask value is 35.
        /// </summary>
        private void ColorizeMeter()
        {
            peak_level_full_scale_pixels = MeterTableScale.GetMeterFill(m_peak_deflection, type);

            double peak_scale_pix = peak_level_full_scale_pixels * m_full_mask_travel;

            if (peak_scale_pix > m_full_mask_travel)
                peak_scale_pix = m_full_mask_travel;

            if (peak_scale_pix < 0.0)
                peak_scale_pix = 0.0;

            // Math.Ceiling rounds the mask up to whole pixels, so small level changes inside one
            // pixel cause no redraw.
            double peak_scale_mask_pixels = Math.Ceiling(m_full_mask_travel - peak_scale_pix);

            // An exact 0 dB sets both masks to full travel, hiding either deflection.
            if (m_peak_deflection == 0.0) // clear mask items
            {
                prev_mask_value = m_full_mask_travel;
                prev_mask_thresh = m_full_mask_travel;
                redraw_mask = true;
            }
            else
            {
                // Each direction compares against its own stored mask, and the opposite mask is
                // reset to full travel, so only one side is ever uncovered at a time.
                bool up = m_peak_deflection > 0.0;

                if (up && peak_scale_mask_pixels != prev_mask_value)
                {
                    prev_mask_value = peak_scale_mask_pixels;
                    prev_mask_thresh = m_full_mask_travel;
                    redraw_mask = true;
                }
                else if (!up && peak_scale_mask_pixels != prev_mask_thresh)
                {
                    prev_mask_value = m_full_mask_travel;
                    prev_mask_thresh = peak_scale_mask_pixels;
                    redraw_mask = true;
                }
            }

            if (redraw_mask)
            {
                m_dark_mask.Value = prev_mask_value;
                m_light_mask.Value = prev_mask_thresh;
                redraw_mask = false;
            }
        }

        /// <summary>
        /// Starts at 0 dB and attaches the tick handler only when the control is already visible at
        /// load.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {

                m_peak_deflection = 0.0;
                ColorizeMeter();

                if (s_refreshTimer != null)
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            // Removing a fresh delegate works because delegates compare equal by target and
            // method.
            if (s_refreshTimer != null)
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
        }

        /// <summary>
        /// Showing the control resets it to 0 dB and attaches the handler; hiding it detaches the
        /// handler, so hidden meters do no tick work.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                m_peak_deflection = 0.0;
                ColorizeMeter();
                if (s_refreshTimer != null)
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
            }
            else if (s_refreshTimer != null)
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
        }
    }
}
