/*
 * Drives a vertical level meter for one entry of a bound list of meter-bar descriptors. A single
 * static dispatcher timer is shared by every instance; on each tick an instance reads raw and peak
 * values for all entries of its bar, converts them to dB, eases the shown level toward the loudest
 * one and redraws. Drawing masks the unfilled part of two stacked grids, places a peak marker and
 * toggles 0 dB and 6 dB overload indicators. Load, unload and visibility changes attach or detach
 * the instance from the timer, and size changes refresh the cached heights that all drawing uses.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.WpfCustomControls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for OverloadableSignalMeterBar.xaml
    /// </summary>

    internal partial class OverloadableSignalMeterBar
    {
        /// <summary>
        /// Loads the XAML first so the named parts exist. Only the first instance creates the
        /// timer, already enabled, with Send priority and the MeterSettings.MeterUpdateMs interval;
        /// later instances reuse it. No instance gets ticks until OnLoad or OnVisibilityChanged
        /// subscribes it.
        /// </summary>
        public OverloadableSignalMeterBar()
        {
            InitializeComponent();
            
            if (s_refreshTimer == null)
            {
                // create a static Dispatch timer
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send) { Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs), IsEnabled = true };
            }
        }

        /// <summary>
        /// Picks which entry of SingleMeterBars this control draws. The default of -1 leaves
        /// MeterInfo null, so nothing is read until a valid index is set.
        /// </summary>
        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register(nameof(BarNo),
                                                                                              typeof(int),
                                                                                              typeof(OverloadableSignalMeterBar),
                                                                                              new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        /// <summary>
        /// Start and fallback level in dB, used on creation, on reset, for an unbound bar and
        /// whenever a raw or peak value is NaN or not positive.
        /// </summary>
        private const double InitDisplayDbVal = -43;
        private int barIndex = -1;
        private const MeterDisplayType DisplayType = MeterDisplayType.BARGRAPH;
        private readonly List<SingleMeterBarInfo> meterBars = new List<SingleMeterBarInfo>();
        /// <summary>
        /// Null whenever barIndex is outside meterBars; for example barIndex 3 with three entries
        /// gives null, and ticks then let the level fall toward InitDisplayDbVal.
        /// </summary>
        private SingleMeterBarInfo MeterInfo => (barIndex >= 0 && barIndex < meterBars.Count) ? meterBars[barIndex] : null;

        /// <summary>
        /// The new value is copied into barIndex, which is what MeterInfo and the list handler use.
        /// Visibility is set here only when a list is already bound; otherwise the later
        /// SingleMeterBars change decides it.
        /// </summary>
        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // instead of setting BarNo, copy the new value to a variable barIndex. binding BarNo if not done properly
            // seems to set BarNo = 0 randomly, which causes weird behaviour

            OverloadableSignalMeterBar bar = (OverloadableSignalMeterBar)source;
            bar.barIndex = bar.BarNo;
            if (bar.SingleMeterBars != null)
            {
                bar.Visibility = bar.MeterInfo != null ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public int BarNo
        {
            get => (int)GetValue(BarNoProperty);
            set { SetValue(BarNoProperty, value); }
        }

        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register(nameof(SingleMeterBars),
                                                                                                        typeof(List<SingleMeterBarInfo>),
                                                                                                        typeof(OverloadableSignalMeterBar),
                                                                                                        new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        /// <summary>
        /// Rebuilds the private meterBars from the bound list, so later changes to that list's
        /// contents are not seen until the property is set again.
        /// </summary>
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverloadableSignalMeterBar bar = (OverloadableSignalMeterBar)source;

            bar.meterBars.Clear();

            if (bar.SingleMeterBars == null)
            {
                bar.Visibility = Visibility.Hidden;
                return;
            }

            bar.meterBars.AddRange(bar.SingleMeterBars.ToArray());

            // An index out of range, including the default -1, hides the control without resetting
            // its level.
            if (bar.barIndex < 0 || bar.barIndex >= bar.meterBars.Count)
            { 
                bar.Visibility = Visibility.Hidden;
                return;
            }

            // Clears the 6 dB timestamp, restarts the level at InitDisplayDbVal and redraws before
            // the bar is shown, so it does not appear with a stale fill.
            bar.overload6dBTimestamp = 0;
            bar.DbLevel = InitDisplayDbVal;
            bar.UpdateDisplay();
            bar.Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get => (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty);
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        /// <summary>
        /// Exposed with a getter only; UpdateOverloads writes it on every redraw so bindings can
        /// follow the 0 dB state.
        /// </summary>
        public static readonly DependencyProperty Overload0dBProperty = DependencyProperty.Register(nameof(Overload0dB),
                                                                                                    typeof(bool),
                                                                                                    typeof(OverloadableSignalMeterBar),
                                                                                                    new UIPropertyMetadata(false));
        public bool Overload0dB => (bool)GetValue(Overload0dBProperty);

        /// <summary>
        /// Written on every redraw by UpdateOverloads from the latched 6 dB state.
        /// </summary>
        public static readonly DependencyProperty Overload6dBProperty = DependencyProperty.Register(nameof(Overload6dB),
                                                                                                    typeof(bool),
                                                                                                    typeof(OverloadableSignalMeterBar),
                                                                                                    new UIPropertyMetadata(false));
        public bool Overload6dB => (bool)GetValue(Overload6dBProperty);

        public static readonly DependencyProperty PeakHoldVisibilityProperty = DependencyProperty.Register(nameof(PeakHoldVisibility),
                                                                                                           typeof(Visibility),
                                                                                                           typeof(OverloadableSignalMeterBar),
                                                                                                           new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));
        /// <summary>
        /// UpdatePeakLevel reads the cached showPeakHold flag; when it is false the peak marker's
        /// position is not updated.
        /// </summary>
        private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverloadableSignalMeterBar bar = (OverloadableSignalMeterBar)source;

            bar.showPeakHold = bar.PeakHoldVisibility == Visibility.Visible;
        }

        public Visibility PeakHoldVisibility
        {
            get => (Visibility)GetValue(PeakHoldVisibilityProperty);
            set { SetValue(PeakHoldVisibilityProperty, value); }
        }

        /// <summary>
        /// Setting this changes only the level the next tick eases from; it does not redraw by
        /// itself.
        /// </summary>
        public double DbLevel
        {
            get => currentDbLevel;
            set
            {
                currentDbLevel = value;
            }
        }

        /// <summary>
        /// The display scale limits in dB are turned into linear amplitudes via 10^(dB/20), so a
        /// limit of -60 dB would give 0.001. Raw values are clamped to this range before
        /// conversion, which keeps the current level on the scale; peak values are not clamped.
        /// </summary>
        private readonly double minLinearLevel = Math.Pow(10, 0.05 * MeterTableScale.MinScaleVal(DisplayType));
        private readonly double maxLinearLevel = Math.Pow(10, 0.05 * MeterTableScale.MaxScaleVal(DisplayType));
        private double currentDbLevel = InitDisplayDbVal;
        private double currentFill = 0;
        private double currentFillHeight = 0;
        private double peakDbLevel = InitDisplayDbVal;
        /// <summary>
        /// Filled in by OnRenderSizeChanged and zero before the first layout, so any redraw before
        /// that produces zero-height fills.
        /// </summary>
        private double totalHeight = 0;
        private double lowerHeight = 0;
        private double upperHeight = 0;
        private double unfilledHeight = 0;
        private bool overload0dB = false;
        private bool overload6dB = false;
        private static DispatcherTimer s_refreshTimer = null;
        /// <summary>
        /// Starts at 0, so the first tick sees a very large elapsed time and its step is limited
        /// only by the clamp to the target level.
        /// </summary>
        private long lastTickTimestamp;
        /// <summary>
        /// Stopwatch time of the most recent tick whose level reached 6 dB; the hold window is
        /// measured from it.
        /// </summary>
        private long overload6dBTimestamp;
        private bool showPeakHold = true;
        private Thickness peakMargin = new Thickness(2, 0, 2, 0);

        /// <summary>
        /// Both grid heights are read after the base handling, and totalHeight is their sum; the
        /// mask and marker maths assume the upper grid sits above the lower one.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            lowerHeight = lowerGrid.ActualHeight;
            upperHeight = upperGrid.ActualHeight;
            totalHeight = lowerHeight + upperHeight;
            UpdateDisplay();
        }

        /// <summary>
        /// Takes the maximum current and peak level over every entry of the bar, then eases,
        /// applies peak hold and overload latching, and redraws.
        /// </summary>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            const double InitDisplayDbVal = OverloadableSignalMeterBar.InitDisplayDbVal;
            ///////////////////////
            // GET THE CURRENT LEVEL
            ///////////////////////
            double dbCurrentLevel = InitDisplayDbVal, dbPeakLevel = InitDisplayDbVal;

            // When the bar is unbound or hidden, both targets stay at InitDisplayDbVal, so the
            // shown level decays toward it.
            if (MeterInfo != null && IsVisible) // if bound
            {
                overload0dB = false;
                foreach (var meterEntry in MeterInfo.MeterEntries)
                {
                    // Index 0 is used as the raw level and index 1 as the peak level.
                    double[] meterValues = MeterSlots.GetRawAndPeakMeterValue(meterEntry);

                    // if undefined for some reason
                    double currentLevel = double.IsNaN(meterValues[0]) || meterValues[0] <= 0 ? InitDisplayDbVal
                                                                                             : 20 * Math.Log10(PRIRORA.UtilsLib.Ranges.RangeLimitHelper.RangeLimit(meterValues[0], minLinearLevel, maxLinearLevel));
                    // Both values become dB through 20·log10, so 0.5 gives about -6.02 dB and 2.0
                    // about +6.02 dB.
                    double peakLevel = double.IsNaN(meterValues[1]) || meterValues[1] <= 0 ? InitDisplayDbVal
                                                                                          : 20 * Math.Log10(meterValues[1]);

                    // get the max
                    dbCurrentLevel = Math.Max(dbCurrentLevel, currentLevel);
                    dbPeakLevel = Math.Max(dbPeakLevel, peakLevel);

                    // The 0 dB flag becomes true if any entry reports an overload, and entries are
                    // not queried again once one has.
                    if (!overload0dB)
                    {
                        overload0dB = MeterSlots.GetMeterOverload(meterEntry);
                    }
                }
            }

            ///////////////
            //DECAY CURRENT level
            ///////////////
            long now = Stopwatch.GetTimestamp();
            // Converts the Stopwatch tick difference to seconds, because the step from
            // GetScaledDeltaDb is scaled by elapsed time.
            double elapsedSeconds = (double)(now - lastTickTimestamp) / Stopwatch.Frequency;
            lastTickTimestamp = now;

            // current level decay
            bool rising = dbCurrentLevel >= currentDbLevel;
            // The step is a rate for rising or falling at the current level, times elapsed
            // seconds, clamped so it never passes the target. For example, current -20, target -10
            // and a step of 15 is cut to 10, landing exactly on -10.
            double deltaDb = MeterTableScale.GetScaledDeltaDb(rising, currentDbLevel, DisplayType);
            deltaDb *= elapsedSeconds;
            if (rising) deltaDb = Math.Min(deltaDb, dbCurrentLevel - currentDbLevel);
            else deltaDb = Math.Max(deltaDb, dbCurrentLevel - currentDbLevel);
            currentDbLevel += deltaDb;

            // do peak hold
            peakDbLevel = Math.Max(dbPeakLevel, currentDbLevel);

            //////////
            // Overload at 6dB
            //////////
            if (dbCurrentLevel >= 6)
            {
                // peak is ABOVE overload
                overload6dB = true;
                // Latches on the unsmoothed level and refreshes the timestamp on every tick that
                // stays at or above 6 dB.
                overload6dBTimestamp = now;
            }
            else if (overload6dB)
            {
                // The latch clears once the time since the last 6 dB tick exceeds
                // OverloadHoldDuration seconds; a setting of 3 clears it on the first tick more
                // than 3 s later. A setting of 61 uses int.MaxValue seconds as the window instead.
                bool holdForever = MeterSettings.Instance.OverloadHoldDuration == 61;
                // check expiration
                if (now - overload6dBTimestamp > Stopwatch.Frequency * (holdForever ? int.MaxValue : MeterSettings.Instance.OverloadHoldDuration))
                {
                    overload6dB = false;
                }
            }

            ////////
            // UPDATE THE DISPLAY
            UpdateDisplay();
        }

        /// <summary>
        /// Converts the level to a fill fraction, then to pixels measured up from the bottom. The
        /// unfilled height from the top, rounded up, is hidden by the upper mask first and any rest
        /// by the lower mask. With upper 100, lower 100 and fill 0.3, the fill is 60 and the
        /// unfilled height is 140, giving upperMask 100 and lowerMask 40.
        /// </summary>
        private void UpdateCurrentLevel()
        {
            //////////
            // CURRENT LEVEL
            //////////

            currentFill = MeterTableScale.GetMeterFill(currentDbLevel, DisplayType);

            currentFillHeight = currentFill * totalHeight;

            // no value other than 0/1 out of range.  rounding and float accuracy 
            // issues might put 1 symbol off the screen
            if (currentFillHeight > totalHeight - 1)
            {
                // Caps the fill so that, after rounding up, at least one pixel stays unfilled.
                currentFillHeight = totalHeight - 1;
            }

            // can't be negative.  0 (infinity) for symbols is at the TOP of the screen.  you grow the
            // bar by moving DOWN towards the bottom (i.e., i lower symbol)
            if (currentFillHeight < 0)
            {
                currentFillHeight = 0;
            }

            // round up so get 1st symbol (last row) on even when at 0 (or when symbol partially displays)
            double currentheight = Math.Ceiling(totalHeight - currentFillHeight);
            // Masks are written only when the rounded unfilled height changes, which avoids layout
            // work on ticks where nothing moved.
            if (currentheight != unfilledHeight)
            {
                unfilledHeight = currentheight;
                if (unfilledHeight > upperHeight)
                {
                    upperMask.Value = upperHeight;
                    lowerMask.Value = unfilledHeight - upperHeight;
                }
                else
                {
                    upperMask.Value = unfilledHeight;
                    lowerMask.Value = 0;
                }
            }
        }

        /// <summary>
        /// Peak height in pixels is measured up from the bottom minus one. The lower marker is used
        /// while that fits the lower grid; otherwise the upper marker is used, offset by
        /// lowerHeight. With lower 100 and a peak at 130, the upper marker gets bottom margin 30.
        /// One Thickness is shared by both markers, and only one marker is opaque at a time.
        /// </summary>
        private void UpdatePeakLevel()
        {
            if (showPeakHold == true)
            {
                //////////
                // PEAK LEVEL
                //////////

                double currPeakHeight = MeterTableScale.GetMeterFill(peakDbLevel, DisplayType) * totalHeight - 1;
                if (currPeakHeight < 0) currPeakHeight = 0;

                if (currPeakHeight <= lowerHeight - 1)
                {
                    if (peakMargin.Bottom != currPeakHeight)
                    {
                        upperPeakMarker.Opacity = 0;
                        lowerPeakMarker.Opacity = 1;
                        peakMargin.Bottom = currPeakHeight;
                        lowerPeakMarker.Margin = peakMargin;
                    }
                }
                else
                {
                    if (peakMargin.Bottom != currPeakHeight - lowerHeight)
                    {
                        upperPeakMarker.Opacity = 1;
                        lowerPeakMarker.Opacity = 0;
                        peakMargin.Bottom = currPeakHeight - lowerHeight;
                        upperPeakMarker.Margin = peakMargin;
                    }
                }
            }
        }

        /// <summary>
        /// Indicator and border are shown or hidden together, and Visibility is written only on a
        /// change. The matching dependency property is set on every call.
        /// </summary>
        private void UpdateOverloads()
        {
            //////////
            // OVERLOAD 0dB
            //////////

            if (overload0dB == true)
            {
                if (overload0dBIndicator.Visibility != Visibility.Visible)
                {
                    overload0dBIndicator.Visibility = Visibility.Visible;
                    overload0dBBorder.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (overload0dBIndicator.Visibility != Visibility.Hidden)
                {
                    overload0dBIndicator.Visibility = Visibility.Hidden;
                    overload0dBBorder.Visibility = Visibility.Hidden;
                }
            }

            SetValue(Overload0dBProperty, overload0dB);

            //////////
            // OVERLOAD 6dB
            //////////

            if (overload6dB == true)
            {
                if (overload6dBIndicator.Visibility != Visibility.Visible)
                {
                    overload6dBIndicator.Visibility = Visibility.Visible;
                    overload6dBBorder.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (overload6dBIndicator.Visibility != Visibility.Hidden)
                {
                    overload6dBIndicator.Visibility = Visibility.Hidden;
                    overload6dBBorder.Visibility = Visibility.Hidden;
                }
            }

            SetValue(Overload6dBProperty, overload6dB);
        }

        /// <summary>
        /// Order: level masks, then peak marker, then overload indicators. All three use the
        /// heights cached by OnRenderSizeChanged.
        /// </summary>
        private void UpdateDisplay()
        {
            UpdateCurrentLevel();
            UpdatePeakLevel();
            UpdateOverloads();
        }

        /// <summary>
        /// Resets level and peak, redraws and subscribes to the shared timer, but only when
        /// visible; a control loaded hidden subscribes later through OnVisibilityChanged.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                currentDbLevel = InitDisplayDbVal;
                peakDbLevel = InitDisplayDbVal;
                UpdateDisplay();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
        }

        /// <summary>
        /// Detaches from the shared timer so it stops calling this instance after unload.
        /// </summary>
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }

        /// <summary>
        /// On becoming visible, one tick runs at once so the display catches up before the next
        /// interval, and the control then subscribes. On hiding it unsubscribes; the null event
        /// args are never read by the tick handler.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                s_refreshTimer_Tick(sender, null);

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
