/*
 * Draws a signal level meter bar with a smoothed display level, a peak-hold marker and two
 * overload lamps for the group of meter entries that BarNo picks from SingleMeterBars. A static
 * DispatcherTimer, created by the first instance, calls s_refreshTimer_Tick on each loaded,
 * visible bar. The tick reads raw and peak values, converts them to decibels and moves displayDb
 * toward the loudest reading at a rate scaled by elapsed time; it also updates the overload flags.
 * UpdateDisplay then turns displayDb and peakDb into mask heights split over an upper and a lower
 * grid. It also positions the peak-hold marker in whichever grid it falls in and shows or hides
 * the lamps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for OverloadableSignalMeterBar.xaml
    /// </summary>
    internal partial class OverloadableSignalMeterBar
    {
        #region private members
        private int barIndex;

        private const MeterDisplayType DisplayType = MeterDisplayType.SignalLevel; // for algorithm decisions
        /// <summary>
        /// Level used for silence, for invalid readings and for resets; displayDb, peakDb and each
        /// tick's maxima all start from it.
        /// </summary>
        private const double InitDisplayDbVal = -43.0;

        private static DispatcherTimer s_refreshTimer;

        /// <summary>
        /// Stopwatch ticks of the previous refresh. It starts at 0, so the first tick sees a very
        /// long elapsed time and the display moves straight to the reading.
        /// </summary>
        private long lastTickTimestamp;
        /// <summary>
        /// Time of the most recent reading at or above 6 dB, used to time how long the 6 dB lamp
        /// stays lit.
        /// </summary>
        private long overload6dBTimestamp;
        private readonly List<SingleMeterBarInfo> meterBarInfos = new List<SingleMeterBarInfo>();
        /// <summary>
        /// Scale bounds converted from decibels to raw amplitude with 10^(dB/20), e.g. a -20 dB
        /// bound gives 0.1; raw levels are clamped to these bounds before their logarithm is taken.
        /// </summary>
        private readonly double minRawValue = Math.Pow(10.0, (1.0 / 20.0) * MeterTableScale.MinScaleVal(DisplayType));
        private readonly double maxRawValue = Math.Pow(10.0, (1.0 / 20.0) * MeterTableScale.MaxScaleVal(DisplayType));

        private double displayDb = InitDisplayDbVal;
        private double peakDb = InitDisplayDbVal;
        private double meterFill;

        private double fillHeight;
        private double totalHeight;
        private double lowerHeight;
        private double upperHeight;
        private double maskHeight;
        /// <summary>
        /// Mirrors PeakHoldVisibility; while it is false, UpdatePeakHold leaves the markers as they
        /// are.
        /// </summary>
        private bool showPeakHold = true;
        private bool overload0dB;
        private bool overload6dB;
        /// <summary>
        /// One margin is reused for both peak-hold markers. Only Bottom changes, and it also serves
        /// as the last position, so unchanged positions are not written again.
        /// </summary>
        private Thickness peakHoldMargin = new Thickness(2.0, 0.0, 2.0, 0.0);

        #endregion

        public OverloadableSignalMeterBar()
        {
            InitializeComponent();

            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs),
                    IsEnabled = true
                };
            }
        }

        #region DependencyProperty handlers        

        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                return ((barIndex >= 0) && (barIndex < meterBarInfos.Count)) ? meterBarInfos[barIndex] : null;
            }
        }

        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register("BarNo", typeof(int), typeof(OverloadableSignalMeterBar),
            new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverloadableSignalMeterBar meterBar = (OverloadableSignalMeterBar)source;

            // Only the index is stored; visibility is decided when SingleMeterBars is set, so
            // BarNo must be set first for a valid index to show the bar.
            meterBar.barIndex = meterBar.BarNo;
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

        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>), typeof(OverloadableSignalMeterBar),
            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverloadableSignalMeterBar meterBar = (OverloadableSignalMeterBar)source;

            //Initialize meterInfo block
            meterBar.meterBarInfos.Clear();
            if (meterBar.SingleMeterBars == null)
            {
                meterBar.Visibility = Visibility.Collapsed;
                return;
            }
            meterBar.meterBarInfos.AddRange(meterBar.SingleMeterBars.ToArray());

            if ((meterBar.barIndex < 0) || (meterBar.barIndex >= meterBar.meterBarInfos.Count))
            {
                meterBar.Visibility = Visibility.Collapsed;
                return;
            }

            // On setting value in the first time (or whenever MeterInfo is changed),
            // the value restored is the initial value
            meterBar.overload6dBTimestamp = 0;
            // Also clears a held 6 dB overload, so a newly assigned group starts with that lamp
            // off.
            meterBar.overload6dB = false;
            meterBar.displayDb = InitDisplayDbVal;
            meterBar.UpdateDisplay();
            meterBar.Visibility = Visibility.Visible;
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

        public static readonly DependencyProperty Overload0dBProperty =
            DependencyProperty.Register("Overload0dB", typeof(bool), typeof(OverloadableSignalMeterBar),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Callers can only read this; UpdateOverloadIndicators writes it with SetValue on every
        /// display update, so bindings can follow the 0 dB lamp.
        /// </summary>
        public bool Overload0dB
        {
            get
            {
                return (bool)GetValue(Overload0dBProperty);
            }
        }

        public static readonly DependencyProperty Overload6dBProperty =
            DependencyProperty.Register("Overload6dB", typeof(bool), typeof(OverloadableSignalMeterBar),
            new UIPropertyMetadata(false));

        public bool Overload6dB
        {
            get
            {
                return (bool)GetValue(Overload6dBProperty);
            }
        }

        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register("PeakHoldVisibility", typeof(Visibility), typeof(OverloadableSignalMeterBar),
            new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

        private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meter = (OverloadableSignalMeterBar)source;

            meter.showPeakHold = meter.PeakHoldVisibility == Visibility.Visible;
        }

        public Visibility PeakHoldVisibility
        {
            get
            {
                return (Visibility)GetValue(PeakHoldVisibilityProperty);
            }
            set
            {
                SetValue(PeakHoldVisibilityProperty, value);
            }
        }

        #endregion

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Mask and peak-hold positions are measured in these heights, so both are recomputed
            // after every resize.
            lowerHeight = lowerGrid.ActualHeight;
            upperHeight = upperGrid.ActualHeight;
            totalHeight = lowerHeight + upperHeight;

            UpdateDisplay();
        }

        void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            // Each tick starts from the silence level, so a hidden bar, or one without MeterInfo,
            // falls toward it.
            double maxdB = InitDisplayDbVal;
            double peakdB = InitDisplayDbVal;

            if ((MeterInfo != null) && (IsVisible))
            {
                // Cleared only when readings are taken, so a hidden bar keeps its last 0 dB state.
                overload0dB = false;

                //Loop through all meter entries and get single maximum reading
                foreach (MeterEntry meterEntry in MeterInfo.MeterEntries)
                {
                    // Index 0 holds the current level and index 1 the peak.
                    double[] mRaw = MeterSlots.GetRawAndPeakMeterValue(meterEntry);
                    double curdB;
                    if (double.IsNaN(mRaw[0]) || (mRaw[0] <= 0))
                    {
                        curdB = InitDisplayDbVal;
                    }
                    else
                    {
                        // The current level is clamped to the scale range before conversion; the
                        // peak value is not.
                        curdB = 20 * Math.Log10(RangeLimitHelper.RangeLimit(mRaw[0], minRawValue, maxRawValue));
                    }

                    double curPeakdB;
                    if (double.IsNaN(mRaw[1]) || (mRaw[1] <= 0))
                    {
                        curPeakdB = InitDisplayDbVal;
                    }
                    else
                    {
                        curPeakdB = 20 * Math.Log10(mRaw[1]);
                    }

                    // Across entries the loudest level and the loudest peak win, and the two may
                    // come from different entries.
                    maxdB = Math.Max(maxdB, curdB);
                    peakdB = Math.Max(peakdB, curPeakdB);

                    // Any one entry reporting overload lights the 0 dB lamp; later entries are not
                    // queried once one has.
                    if (!overload0dB)
                    {
                        overload0dB = MeterSlots.GetMeterOverload(meterEntry);
                    }
                }
            }

            // Do regular meter scaling...
            long t = Stopwatch.GetTimestamp();
            // Elapsed seconds since the previous tick, from the Stopwatch tick difference divided
            // by Stopwatch.Frequency.
            double timediffInSec = ((double)(t - this.lastTickTimestamp)) / ((double)Stopwatch.Frequency);
            this.lastTickTimestamp = t;

            bool isRising = (maxdB >= this.displayDb);
            // The rate from MeterTableScale is multiplied by the elapsed seconds and then limited
            // so the step never passes the target. E.g. displayDb -20, target -10, rate 50 and
            // 0.05 s give a step of 2.5, to -17.5 dB; a product above 10 would stop exactly at
            // -10.
            double scaledDeltaSize = MeterTableScale.GetScaledDeltaDb(isRising, this.displayDb, DisplayType);
            scaledDeltaSize *= (timediffInSec);
            if (isRising)
            {
                scaledDeltaSize = Math.Min(scaledDeltaSize, maxdB - this.displayDb);
            }
            else
            {
                // When falling, the difference is negative, and Math.Max keeps the new level at or
                // above the target.
                scaledDeltaSize = Math.Max(scaledDeltaSize, maxdB - this.displayDb);
            }

            this.displayDb += scaledDeltaSize;
            // The peak is never drawn below the current level, so the marker sits on or above the
            // fill.
            this.peakDb = Math.Max(peakdB, this.displayDb);

            // Uses the loudest clamped level, not the peak, and each such tick restarts the hold
            // time.
            if (maxdB >= 6.0)
            {
                overload6dB = true;
                overload6dBTimestamp = t;
            }
            else if (overload6dB)
            {
                // When the hold duration setting equals 61.0, the flag named latched is true and
                // the hold limit becomes 2.147483647E+09 seconds instead of the setting. Otherwise
                // the lamp goes off once OverloadHoldDuration seconds pass without a 6 dB reading.
                bool latched = (Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61.0);
                if ((t - overload6dBTimestamp) > Stopwatch.Frequency * (latched ? 2.147483647E+09 : Singleton<MeterSettings>.Instance.OverloadHoldDuration))
                {
                    overload6dB = false;
                }
            }

            UpdateDisplay();
        }

        private void UpdateMeterFill()
        {
            // The fill is capped one unit below the total height and at zero, and the masked part
            // above it is then rounded up.
            meterFill = MeterTableScale.GetMeterFill(displayDb, DisplayType);

            fillHeight = meterFill * totalHeight;

            if (fillHeight > (totalHeight - 1.0))
            {
                fillHeight = totalHeight - 1.0;
            }
            if (fillHeight < 0.0)
            {
                fillHeight = 0.0;
            }

            // The mask covers the upper grid first and spills into the lower one, and it is
            // written only when the rounded height changes. E.g. upper 40, lower 160 and a fill of
            // 0.5 of 200 give a mask of 100, so the upper mask is 40 and the lower mask 60.
            double topValueRounded = Math.Ceiling(totalHeight - fillHeight);
            if (topValueRounded != maskHeight)
            {
                maskHeight = topValueRounded;
                if (maskHeight > upperHeight)
                {
                    upperMask.Value = upperHeight;
                    lowerMask.Value = (maskHeight - upperHeight);
                }
                else
                {
                    upperMask.Value = maskHeight;
                    lowerMask.Value = 0.0;
                }
            }
        }

        private void UpdatePeakHold()
        {
            // NOTE this code assumes the indicator is always fully inside of the overall meter bar.

            if (showPeakHold == true)
            {
                // Marker offset from the bottom, in the same units as the fill, one less than the
                // peak's fill height and never below 0.
                double peakPosition = MeterTableScale.GetMeterFill(this.peakDb, DisplayType) * totalHeight - 1.0;

                if (peakPosition < 0.0)
                {
                    peakPosition = 0.0;
                }

                // Positions within the lower grid move the lower marker. Higher positions move the
                // upper marker, measured from the top of the lower grid: with lower 160, position
                // 170 gives a Bottom of 10. Only the marker in use is opaque.
                if (peakPosition <= (lowerHeight - 1.0))
                {
                    if (peakHoldMargin.Bottom != peakPosition)
                    {
                        upperPeakHold.Opacity = 0;
                        lowerPeakHold.Opacity = 1;

                        peakHoldMargin.Bottom = peakPosition;
                        lowerPeakHold.Margin = peakHoldMargin;
                    }
                }
                else
                {
                    if (peakHoldMargin.Bottom != (peakPosition - lowerHeight))
                    {
                        upperPeakHold.Opacity = 1;
                        lowerPeakHold.Opacity = 0;

                        peakHoldMargin.Bottom = peakPosition - lowerHeight;
                        upperPeakHold.Margin = peakHoldMargin;
                    }
                }
            }
        }

        private void UpdateOverloadIndicators()
        {
            if (overload0dB)
            {
                // LED and frame are switched together, and only when the LED's state differs;
                // Hidden keeps their layout space.
                if (overload0dBLed.Visibility != Visibility.Visible)
                {
                    overload0dBLed.Visibility = Visibility.Visible;
                    overload0dBFrame.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (overload0dBLed.Visibility != Visibility.Hidden)
                {
                    overload0dBLed.Visibility = Visibility.Hidden;
                    overload0dBFrame.Visibility = Visibility.Hidden;
                }
            }

            this.SetValue(Overload0dBProperty, overload0dB);

            if (overload6dB)
            {
                if (overload6dBLed.Visibility != Visibility.Visible)
                {
                    overload6dBLed.Visibility = Visibility.Visible;
                    overload6dBFrame.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (overload6dBLed.Visibility != Visibility.Hidden)
                {
                    overload6dBLed.Visibility = Visibility.Hidden;
                    overload6dBFrame.Visibility = Visibility.Hidden;
                }
            }

            this.SetValue(Overload6dBProperty, overload6dB);
        }

        /// <summary>
        /// Runs fill, then peak marker, then lamps; each step reads fields that the tick handler or
        /// the reset paths set.
        /// </summary>
        private void UpdateDisplay()
        {
            UpdateMeterFill();
            UpdatePeakHold();
            UpdateOverloadIndicators();
        }


        /// <summary>
        /// A bar that is hidden at load time is hooked to the timer later, by OnVisibilityChanged.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                displayDb = InitDisplayDbVal;
                this.peakDb = InitDisplayDbVal;
                UpdateDisplay();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Runs the tick handler at once so the bar shows current readings when it appears;
                // with a stale lastTickTimestamp the elapsed time is long, so the level moves
                // straight to the reading.
                s_refreshTimer_Tick(sender, null); // do an immediate update.

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }

                return;
            }

            // Hidden bars are unhooked, so the shared timer does no work for them.
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }
    }
}
