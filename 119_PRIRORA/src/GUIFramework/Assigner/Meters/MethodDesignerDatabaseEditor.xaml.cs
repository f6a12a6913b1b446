/*
 * Drives a bar meter for one entry of a list of meter bars on the Program scale, with smooth
 * movement, a peak-hold cursor and two overload indicators. A static DispatcherTimer created by
 * the first instance is shared by all instances, which attach their tick handler while loaded and
 * visible. Each tick reads level and peak from every meter source of the selected entry, takes the
 * highest of each in decibels, moves the displayed level toward the target at a rate scaled by
 * elapsed time, and updates the 0 dB and +6 dB overload flags. UpdateMeter then redraws the bar
 * masks, the peak cursor and the overload signs, in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for MethodDesignerDatabaseEditor.xaml
    /// </summary>
    internal partial class MethodDesignerDatabaseEditor : MeterBarControl
    {
        const MeterDisplayType DisplayType = MeterDisplayType.Program;

        /// <summary>
        /// Converts the scale's dB bounds to linear amplitude with 10^(dB/20); a bound of -60 dB
        /// would give 0.001. Level readings are clamped to this range before conversion back to dB.
        /// </summary>
        readonly double MIN_SCALE_VAL = Math.Pow(10, 0.05 * MeterTableScale.MinScaleVal(DisplayType));
        readonly double MAX_SCALE_VAL = Math.Pow(10, 0.05 * MeterTableScale.MaxScaleVal(DisplayType));

        /// <summary>
        /// Floor and reset value in dB for level and peak; readings that are NaN or not positive
        /// also map to it.
        /// </summary>
        const double INIT_DISPLAY_DB_VAL = -43.0;
        /// <summary>
        /// Displayed level in dB; it moves gradually toward the measured level rather than jumping
        /// to it.
        /// </summary>
        private double r_val = INIT_DISPLAY_DB_VAL;
        private double m_peak_deflection = INIT_DISPLAY_DB_VAL;
        private double peak_level_full_scale_pixels = 0;
        private double prev_mask_value = 0;
        private bool m_overload_0dB = false;
        private bool m_overload_6dB = false;
        private bool m_show_peak_hold = true;
        /// <summary>
        /// Starting at 0 makes the first frame duration very long, so the first step is clamped to
        /// the full gap and the bar jumps straight to the measured level.
        /// </summary>
        private long m_last_timestamp = 0;
        private long m_last_overload_timestamp = 0;
        /// <summary>
        /// One Thickness is reused for both peak cursor fillers; only its Bottom changes, and
        /// comparing it avoids redundant Margin writes.
        /// </summary>
        private Thickness _peak_cursor_margin = new Thickness(2.0, 0.0, 2.0, 0.0);

        private static DispatcherTimer s_refreshTimer;


        // Preallocate this array
        readonly List<SingleMeterBarInfo> m_meterInfo = new List<SingleMeterBarInfo>();

        public MethodDesignerDatabaseEditor()
        {
            InitializeComponent();

            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(MeterSettings.METER_UPDATE_MS),
                    IsEnabled = true
                };
            }
        }

        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register("BarNo",
        typeof(int),
        typeof(MethodDesignerDatabaseEditor),
        new UIPropertyMetadata(-1, new PropertyChangedCallback(OnBarNoPropertyChanged)));

        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars", typeof (List<SingleMeterBarInfo>), typeof (MethodDesignerDatabaseEditor),
            new PropertyMetadata(new PropertyChangedCallback(OnSingleMeterBarsPropertyChanged)));

        /// <summary>
        /// The two overload properties have read-only wrappers and are written only through
        /// SetValue in UpdateOverloadSigns, which lets bindings observe the overload state.
        /// </summary>
        public static readonly DependencyProperty Overload0dBProperty =
            DependencyProperty.Register("Overload0dB", typeof(bool), typeof(MethodDesignerDatabaseEditor),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty Overload6dBProperty =
            DependencyProperty.Register("Overload6dB", typeof(bool), typeof(MethodDesignerDatabaseEditor),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register("PeakHoldVisibility", typeof(Visibility), typeof(MethodDesignerDatabaseEditor),
            new UIPropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnPeakHoldVisibilityChanged)));


        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                return (bar_no >= 0 && bar_no < m_meterInfo.Count) ? m_meterInfo[bar_no] : null;
            }
        }

        private int bar_no = -1;

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            MethodDesignerDatabaseEditor bar = (MethodDesignerDatabaseEditor)source;
            bar.bar_no = bar.BarNo;
        }

        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        /// <summary>
        /// Visibility is decided only here, so BarNo must already hold the wanted index; a valid
        /// update also clears the overload hold time and resets the level to the floor.
        /// </summary>
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            MethodDesignerDatabaseEditor bar = (MethodDesignerDatabaseEditor) source;

            bar.m_meterInfo.Clear();

            if (bar.SingleMeterBars == null)
            {
                bar.Visibility = Visibility.Hidden;
                return;
            }

            bar.m_meterInfo.AddRange(bar.SingleMeterBars.ToArray());

            if (bar.bar_no < 0 || bar.bar_no >= bar.m_meterInfo.Count)
            {
                bar.Visibility = Visibility.Hidden;
                return;
            }

            bar.m_last_overload_timestamp = 0;
            bar.r_val = INIT_DISPLAY_DB_VAL;
            bar.UpdateMeter();
            bar.Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        public bool Overload0dB
        {
            get
            {
                return (bool) GetValue(Overload0dBProperty);
            }
        }

        public bool Overload6dB
        {
            get
            {
                return (bool)GetValue(Overload6dBProperty);
            }
        }


        private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            MethodDesignerDatabaseEditor bar = (MethodDesignerDatabaseEditor) source;

            // The cached flag makes DrawPeakCursor skip its work; the cursor is not moved while
            // peak hold is off.
            bar.m_show_peak_hold = bar.PeakHoldVisibility == Visibility.Visible;
        }

        public Visibility PeakHoldVisibility
        {
            get { return (Visibility)GetValue(PeakHoldVisibilityProperty); }
            set { SetValue(PeakHoldVisibilityProperty, value); }
        }

        double m_full_mask_travel = 0;
        double m_small_mask_travel = 0;
        double m_overload_clear_mask_travel = 0;

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The bottom host gives the normal range and the top host gives the overload range;
            // the bar fills over both of them combined.
            m_full_mask_travel = m_bottom_mask_host.ActualHeight;
            m_small_mask_travel = m_top_mask_host.ActualHeight;
            m_overload_clear_mask_travel = m_full_mask_travel + m_small_mask_travel;
            UpdateMeter();
        }

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
           
            double new_level_db = INIT_DISPLAY_DB_VAL;
            double new_peak_db = INIT_DISPLAY_DB_VAL;

            if (MeterInfo != null && IsVisible)
            {
                // Cleared only when entries are read, so a hidden control or one without an entry
                // keeps its last 0 dB overload state.
                m_overload_0dB = false;
                foreach (MeterEntry entry in MeterInfo.MeterEntries)
                {
                    // Unpack level and peak measurement
                    double[] ret = MeterSlots.GetRawAndPeakMeterValue(entry);

                    // Only the level is clamped to the scale range before the log; the peak is
                    // not, so it can exceed the scale maximum.
                    double new_level = (Double.IsNaN(ret[0]) || ret[0] <= 0.0 ? INIT_DISPLAY_DB_VAL : 20.0 * Math.Log10(ret[0].RangeLimit(MIN_SCALE_VAL, MAX_SCALE_VAL)));
                    double new_peak = (Double.IsNaN(ret[1]) || ret[1] <= 0.0 ? INIT_DISPLAY_DB_VAL : 20.0 * Math.Log10(ret[1]));

                    new_level_db = Math.Max(new_level_db, new_level);
                    new_peak_db = Math.Max(new_peak_db, new_peak);

                    // Once any source reports overload, the remaining sources are not queried for
                    // this tick.
                    if (!m_overload_0dB) m_overload_0dB = MeterSlots.GetMeterOverload(entry);

                }
            }



            long now = Stopwatch.GetTimestamp();
            // Elapsed seconds since the previous tick, from Stopwatch ticks divided by ticks per
            // second.
            double frame_duration = (double)(now - m_last_timestamp) / (double)Stopwatch.Frequency;
            m_last_timestamp = now;



            bool goingUp = new_level_db >= r_val;
            // The scale supplies a rate that depends on direction and current level; multiplying
            // by frame time makes movement per second independent of timer jitter.
            var db_delta = MeterTableScale.GetScaledDeltaDb(goingUp, r_val, DisplayType);

            // Gracefully scale deflection response over frame time to simulate uniform, albeit mechanical, response

            db_delta *= frame_duration;

            // Clamping to the remaining gap prevents overshoot; from -20 toward -10 dB a scaled
            // step of 5 moves r_val to -15, while a step of 20 is cut to 10 and lands exactly on
            // -10.
            if (goingUp) db_delta = Math.Min(db_delta, new_level_db - r_val);
            else db_delta = Math.Max(db_delta, new_level_db - r_val);

            r_val += db_delta;

            // The peak cursor never sits below the moving bar, even when the measured peak is
            // lower.
            m_peak_deflection = Math.Max(new_peak_db, r_val); // force sticky peak cursor

            // Because the level was clamped to MAX_SCALE_VAL, this fires only if the scale's
            // maximum reaches +6 dB.
            if (new_level_db >= +6.0)
            {
                m_overload_6dB = true;
                m_last_overload_timestamp = now;
            }
            else if(m_overload_6dB)
            {
                // An OverloadHoldDuration of exactly 61.0 replaces the hold with Int32.MaxValue
                // seconds, which keeps the +6 dB flag set in practice; any other value is a hold
                // time in seconds converted to Stopwatch ticks.
                bool has_hold = Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61.0;
                double max_ovr_time = Stopwatch.Frequency * (has_hold ? Int32.MaxValue : Singleton<MeterSettings>.Instance.OverloadHoldDuration);
                
                if((now - m_last_overload_timestamp) > max_ovr_time)
                {
                    m_overload_6dB = false;
                }
            }
            
            UpdateMeter();
        }



        /// <summary>
        /// Splits one mask length over the two hosts, filling the top mask first; with a top of 10
        /// and a bottom of 90, a fill of 0.5 leaves 50 mask pixels (top 10, bottom 40), and a fill
        /// of 0.95 leaves 5 (top 5, bottom 0).
        /// </summary>
        void DrawMeterBar()
        {
            peak_level_full_scale_pixels = MeterTableScale.GetMeterFill(r_val, DisplayType);

            var peak_scale_pix = peak_level_full_scale_pixels * m_overload_clear_mask_travel;

            // The upper clamp keeps at least one pixel of mask even at full scale.
            if (peak_scale_pix > m_overload_clear_mask_travel - 1.0)
                peak_scale_pix = m_overload_clear_mask_travel - 1.0;

            if (peak_scale_pix < 0.0)
                peak_scale_pix = 0.0;

            var peak_scale_mask_pixels = Math.Ceiling(m_overload_clear_mask_travel - peak_scale_pix);

            if (peak_scale_mask_pixels != prev_mask_value)
            {
                prev_mask_value = peak_scale_mask_pixels;

                if (prev_mask_value > m_small_mask_travel)
                {
                    m_top_mask.Value = m_small_mask_travel;
                    m_bottom_mask.Value = prev_mask_value - m_small_mask_travel;
                }
                else
                {
                    m_top_mask.Value = prev_mask_value;
                    m_bottom_mask.Value = 0.0;
                }
            }
        }

        void UpdateOverloadSigns()
        {
            // The sign and its bezel are always switched together, and only when the state
            // changes, so repeated ticks cause no visibility churn.
            if (m_overload_0dB)
            {
                if (m_overload_0dB_sign.Visibility != Visibility.Visible)
                {
                    m_overload_0dB_sign.Visibility = Visibility.Visible;
                    m_overload_0dB_bezel.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (m_overload_0dB_sign.Visibility != Visibility.Hidden)
                {
                    m_overload_0dB_sign.Visibility = Visibility.Hidden;
                    m_overload_0dB_bezel.Visibility = Visibility.Hidden;
                }
            }
            SetValue(Overload0dBProperty, m_overload_0dB);

            if (m_overload_6dB)
            {
                if (m_overload_6dB_sign.Visibility != Visibility.Visible)
                {
                    m_overload_6dB_sign.Visibility = Visibility.Visible;
                    m_overload_6dB_bezel.Visibility = Visibility.Visible;
                    
                }
            }
            else
            {
                if (m_overload_6dB_sign.Visibility != Visibility.Hidden) 
                {
                    m_overload_6dB_sign.Visibility = Visibility.Hidden;
                    m_overload_6dB_bezel.Visibility = Visibility.Hidden;
                }
            }
            SetValue(Overload6dBProperty, m_overload_6dB);
        }

        void DrawPeakCursor()
        {
            if (!m_show_peak_hold)
                return;

            // The cursor position is the fill over the combined travel less one pixel; positions
            // within the bottom range move the normal filler, and higher positions move the
            // overload filler offset by the bottom height.
            double mask_pixels = MeterTableScale.GetMeterFill(m_peak_deflection, DisplayType) * m_overload_clear_mask_travel - 1.0;

            if(mask_pixels < 0.0)
                mask_pixels = 0.0;

            if (mask_pixels <= (m_full_mask_travel - 1.0))
            {
                if (_peak_cursor_margin.Bottom != mask_pixels)
                {
                    m_overload_filler.Opacity = 0.0;
                    m_full_filler.Opacity = 1.0;

                    _peak_cursor_margin.Bottom = mask_pixels;
                    m_full_filler.Margin = _peak_cursor_margin;
                }
            }
            else
            {
                // With a bottom of 90 and a top of 10, a fill of 0.95 gives 94 pixels, which
                // exceeds 89, so the overload filler is shown with a bottom margin of 4.
                if (_peak_cursor_margin.Bottom != (mask_pixels - m_full_mask_travel))
                {
                    m_overload_filler.Opacity = 1.0;
                    m_full_filler.Opacity = 0.0;
                    _peak_cursor_margin.Bottom = (mask_pixels - m_full_mask_travel);
                    m_overload_filler.Margin = _peak_cursor_margin;
                }
            }

        }

        private void UpdateMeter()
        {
            DrawMeterBar();
            DrawPeakCursor();
            UpdateOverloadSigns();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {

            if (IsVisible)
            {
                // Resets bar and cursor to the floor before the first draw, so a reused control
                // does not show its previous level.
                r_val = INIT_DISPLAY_DB_VAL;
                m_peak_deflection = INIT_DISPLAY_DB_VAL;

                UpdateMeter();

                if (s_refreshTimer != null)
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {

            if (s_refreshTimer != null)
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);

        }

        

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Runs one tick at once so a newly shown meter is redrawn immediately; the long
                // gap since the last tick makes that step reach the measured level directly.
                s_refreshTimer_Tick(sender, null);
                if (s_refreshTimer != null)
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
            }
            else if (s_refreshTimer != null)
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);


        }





    }
}
